/*
 * Sends an object as a JSON body in a POST request. The constructor serializes the object to UTF-8
 * bytes with JsonUtility, StartRequest uploads those bytes and buffers the response, and Dispose
 * drops the bytes.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace ElneBex.Runtime
{
    /// <summary>
    /// post 
    /// 提交协议需要序列化的类继承systeaable
    /// 不要定义构造函数
    /// get属性
    /// </summary>
    public class XHttpRequestBytes : XHttpRequest
    {
        public byte[] arrayBytes;

        public const string CONTENT_TYPE = "CONTENT-TYPE";
        public const string CONTENT_TYPE_TEXT = "text/plain; charset=utf-8";

        public XHttpRequestBytes(string url, object dataObj, Action<string> OnRequestSuccees = null, Action<string> OnRequestFailed = null) : base(url, OnRequestSuccees, OnRequestFailed)
        {
            // A null dataObj skips serialization, leaving arrayBytes null.
            if (dataObj != null)
            {
                string dataStr = JsonUtility.ToJson(dataObj);
                arrayBytes = System.Text.Encoding.UTF8.GetBytes(dataStr);
            }
        }

        public override IEnumerator StartRequest()
        {
            m_WebRequest = new UnityWebRequest(url, "POST");
            UploadHandlerRaw uploadHandlerRaw = new UploadHandlerRaw (this.arrayBytes);
            m_WebRequest.uploadHandler = uploadHandlerRaw;

            m_WebRequest.downloadHandler = new DownloadHandlerBuffer ();

            // The header declares text/plain with a UTF-8 charset, which matches the encoding used
            // in the constructor.
            m_WebRequest.SetRequestHeader (CONTENT_TYPE, CONTENT_TYPE_TEXT);

            yield return m_WebRequest.Send();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Cleared after base.Dispose so the serialized body can be released.
            this.arrayBytes = null;
        }
    }
}
