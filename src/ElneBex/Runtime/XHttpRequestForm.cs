/*
 * Posts an object's public instance fields as form data. The constructor reflects over the fields
 * and copies each name with its ToString value into a WWWForm, StartRequest sends that form
 * through UnityWebRequest.Post, and Dispose releases it.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace ElneBex.Runtime
{
    public class XHttpRequestForm : XHttpRequest
    {
        public WWWForm wwwForm;

        public XHttpRequestForm(string url, object dataObj, Action<string> OnRequestSuccees=null, Action<string> OnRequestFailed=null):base(url, OnRequestSuccees, OnRequestFailed)
        { 
            if (dataObj == null)
            {
                return;
            }
            System.Reflection.FieldInfo[] fieldInfos = dataObj.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
            int length = fieldInfos.Length;
            // A type with no public instance fields leaves wwwForm null, as does a null dataObj.
            if (length >0)
            {
                WWWForm wwwFormTemp = new WWWForm();
                for (int i = 0; i < length; i++)
                {
                    var info = fieldInfos[i];
                    object value = info.GetValue(dataObj);
                    // Null field values become empty strings; for example, fields id=5 and
                    // name=null give form entries id="5" and name="".
                    wwwFormTemp.AddField(info.Name, value != null ? value.ToString() : string.Empty);
                }
                wwwForm = wwwFormTemp;
            }

           
        }
      

        public override IEnumerator StartRequest()
        {
            m_WebRequest = UnityWebRequest.Post(url, wwwForm);
            yield return m_WebRequest.Send();
        }

        public override void Dispose()
        {
            base.Dispose();
            wwwForm = null;
        }

    }
}
