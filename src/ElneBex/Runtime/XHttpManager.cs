/*
 * Queues HTTP requests and runs at most a set number at once as Unity coroutines. Get and Post
 * only add a request object to a wait list. Each frame, Update moves requests from the front of
 * that list into the running list until the cap is reached, and starts a coroutine for each one.
 * That coroutine checks reachability, runs the request's own StartRequest, then calls its success
 * or failure callback, disposes it and drops it from the running list. Instance is set only in
 * Awake, so it is null until a component has awoken, and the last one to awake replaces it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace ElneBex.Runtime
{
    public class XHttpManager : MonoBehaviour
    {
        private static XHttpManager _instance;
        public static XHttpManager Instance { get { return _instance; } }

        private float _timeOut = 10;
        public float TimeOut
        {
            get { return _timeOut; }
            set
            {
                if (value < 0)
                {
                    Debug.LogError("Set failed! Time out seconds can not be less than 0!");
                    return;
                }
                _timeOut = value;
            }
        }

        private Action _noNetwork;
        public Action OnNetworkNotAvailable
        {
            get { return _noNetwork; }
            set {
                // Assigning while a handler is already set logs an error but still replaces it,
                // and assigning null over a set handler logs too.
                if (_noNetwork != null)
                {
                    Debug.LogError("OnNetworkNotAvailable has been replaced but it's not null!");
                }
                _noNetwork = value; 
            }
        }

        private int _maxRequestingCount = 3;
        /// <summary>
        /// XHttpManager允许同时进行的连接数量
        /// </summary>
        public int MaxRequestingCount
        {
            get { return _maxRequestingCount; }
            set
            {
                if (value <= 0)
                {
                    Debug.LogError("Set failed! MaxRequestingCount must be 1 or more");
                    return;
                }
                _maxRequestingCount = value;
            }
        }

        /// <summary>
        /// Waiting requests start in the order they were added, while every entry in
        /// _requestingList has a coroutine in flight.
        /// </summary>
        private List<XHttpRequest> _waitRequestList = new List<XHttpRequest>();
        private List<XHttpRequest> _requestingList = new List<XHttpRequest>();
        private void Awake()
        {
            _instance = this;
        }

        void Update()
        {
            // Example: with a cap of 3, 2 running and 5 waiting, one request moves this frame.
            // Lowering MaxRequestingCount never stops running requests; it only holds back new
            // ones.
            while (_requestingList.Count < _maxRequestingCount && _waitRequestList.Count > 0)
            {
                XHttpRequest q = _waitRequestList[0];
                _requestingList.Add(q);
                _waitRequestList.RemoveAt(0);
                StartCoroutine(StartRequest(q));
            }
        }

        public XHttpRequest Get(string url, object dataObj = null, Action<string> OnRequestSuccees = null, Action<string> OnRequestFailed = null)
        {
            // Nothing is sent here; the request waits until the next Update has a free slot.
            XHttpRequestGet q = new XHttpRequestGet(url, dataObj,OnRequestSuccees, OnRequestFailed);
            _waitRequestList.Add(q);
            return q;
        }


        public XHttpRequest Post(string url, object dataObj = null, Action<string> OnRequestSuccees = null, Action<string> OnRequestFailed = null,bool toJson = true)
        {
            XHttpRequest q = null;
            // toJson picks XHttpRequestBytes, otherwise XHttpRequestForm; both wait in the same
            // queue.
            if (toJson)
            {
                q = new XHttpRequestBytes(url, dataObj, OnRequestSuccees, OnRequestFailed);
            }
            else
            {
                q = new XHttpRequestForm(url, dataObj, OnRequestSuccees, OnRequestFailed);
            }
            _waitRequestList.Add(q);
            return q;
        }

        public void StopRequest(XHttpRequest request)
        {
            // A request found in neither list is left untouched and is not disposed.
            int index = _requestingList.IndexOf(request);
            if (index > -1)
            {
                request.Dispose();
                _requestingList.RemoveAt(index);
                return;
            }

            index = _waitRequestList.IndexOf(request);
            if (index > -1)
            {
                request.Dispose();
                _waitRequestList.RemoveAt(index);
                return;
            }
        }

        public void ClearAllRequest()
        {
            int i = 0;
            int count = _waitRequestList.Count;
            for (; i < count; i++)
            {
                // Disposing clears each request's callbacks, so none of the cleared requests
                // reports success or failure.
                _waitRequestList[i].Dispose();
            }
            _waitRequestList.Clear();

            count = _requestingList.Count;
            for (i = 0; i < count; i++)
            {
                _requestingList[i].Dispose();
            }
            _requestingList.Clear();
        }

        private IEnumerator StartRequest(XHttpRequest q)
        {
            // Reachability is checked when each request starts, not when it is queued. When it
            // fails, the callback fires and then every queued and running request is discarded,
            // including this one.
            if (!IsNetWorkAvailable())
            {
                if (OnNetworkNotAvailable != null)
                {
                    OnNetworkNotAvailable();
                }
                ClearAllRequest();
                yield break;
            }

            // Waits until the request's own coroutine finishes, which for the base class is the
            // whole transfer.
            yield return q.StartRequest();

            if (q.IsError)
            {
                OnRequestFailed(q);
            }
            else
            {
                OnRequestSucceeds(q);
            }
        }

        private bool IsNetWorkAvailable()
        {
            // This only reflects whether the device has a connection of any kind; it does not show
            // that the target host answers.
            return NetworkReachability.NotReachable != Application.internetReachability;
        }

        void OnRequestSucceeds(XHttpRequest q)
        {
            // The callback runs before Dispose, because Dispose sets m_WebRequest to null and Text
            // would then read as an empty string.
            if (q.OnRequestSuccees != null)
            {
                q.OnRequestSuccees(q.Text);
            }
            q.Dispose();
            _requestingList.Remove(q);
        }

        void OnRequestFailed(XHttpRequest q)
        {
            if (q.OnRequestFailed != null)
            {
                q.OnRequestFailed(q.Error);
            }
            q.Dispose();
            _requestingList.Remove(q);
        }


    }

    /// <summary>
    /// StartRequest in this class builds a plain GET from url, and subclasses may override it.
    /// Results are read through the properties below, so they must be read before Dispose.
    /// </summary>
    public class XHttpRequest
    {
        public string url;
        public Action<string> OnRequestSuccees;
        public Action<string> OnRequestFailed;
        protected UnityWebRequest m_WebRequest;
        public UnityWebRequest WebRequest { get { return m_WebRequest; } }

        public bool IsError { 
            get {
                if (m_WebRequest == null)
                {
                    Debug.LogError("Accees XHttpRequest.IsError but m_WebRequest is null!");
                    return true;
                }
                else
                {
                    // Any final status other than 200, such as 204 or 404, counts as failure even
                    // when the transfer itself succeeded.
                    return m_WebRequest.isError || m_WebRequest.responseCode != 200;
                }
            } 
        }
        public string Error
        {
            get
            {
                if (m_WebRequest == null)
                {
                    Debug.LogError("Accees XHttpRequest.Error but m_WebRequest is null!");
                    return string.Empty;
                }
                else
                {
                    string error = m_WebRequest.error;
                    if (string.IsNullOrEmpty(error))
                    {
                        // When no transport error is set, the response body becomes the error
                        // text, so a 500 reply passes the server's message to the failure
                        // callback.
                        return m_WebRequest.downloadHandler.text;
                    }
                    return error;
                }
            }
        }
        public string Text => m_WebRequest == null ? string.Empty : m_WebRequest.downloadHandler.text;
        /// <summary>
        /// With no web request, Text returns an empty string but Data returns null.
        /// </summary>
        public byte[] Data => m_WebRequest == null ? null : m_WebRequest.downloadHandler.data;
        public XHttpRequest(string url, Action<string> OnRequestSuccees = null, Action<string> OnRequestFailed = null)
        {
            this.url = url;
            this.OnRequestSuccees = OnRequestSuccees;
            this.OnRequestFailed = OnRequestFailed;
        }

        public virtual IEnumerator StartRequest()
        {
            m_WebRequest = UnityWebRequest.Get(url);
            yield return m_WebRequest.Send();
        }
 
        public virtual void Dispose()
        {
            if (m_WebRequest != null)
            {
                // An unfinished transfer is aborted before being released. Because m_WebRequest is
                // set to null, a second call only clears the callbacks and url again.
                if (!m_WebRequest.isDone)
                {
                    m_WebRequest.Abort();
                }
                m_WebRequest.Dispose();
                m_WebRequest = null;
            }
            OnRequestSuccees = null;
            OnRequestFailed = null;
            url = null;
        }

    }
}
