/*
 * Builds a GET URL by appending an object's public instance fields to the given url as a query
 * string, and replaces url in the constructor. There is no StartRequest override, so the request
 * itself comes from the base class.
 */
using System;
using System.Text;


namespace ElneBex.Runtime
{
    public class XHttpRequestGet : XHttpRequest
    {
        /// <summary>
        /// One builder is shared by every instance and cleared before each use, so each
        /// construction reuses its buffer instead of allocating a new one.
        /// </summary>
        protected static StringBuilder m_StringBuilder = new StringBuilder(8192);
        public XHttpRequestGet(string url, object dataObj, Action<string> OnRequestSuccees = null, Action<string> OnRequestFailed = null) : base(url, OnRequestSuccees, OnRequestFailed)
        {
            if (dataObj != null)
            {
                System.Reflection.FieldInfo[] fieldInfos = dataObj.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                int length = fieldInfos.Length;
                if (length > 0)
                {
                    m_StringBuilder.Remove(0, m_StringBuilder.Length);
                    m_StringBuilder.Append(url);
                    m_StringBuilder.Append("?");
                    for (int i = 0; i < length; i++)
                    {
                        var info = fieldInfos[i];
                        // Field names are added unescaped and in reflection order; for example,
                        // fields a=1 and b="x y" on url "base" yield "base?a=1&b=x%20y".
                        m_StringBuilder.Append(info.Name);
                        m_StringBuilder.Append("=");
                        // Values are appended URL-escaped; a null value appends nothing.
                        m_StringBuilder.Append(Uri.EscapeDataString(Convert.ToString(info.GetValue(dataObj))));
                        // The separator is skipped after the last field, so no trailing & is
                        // added.
                        if (i < length - 1)
                        {
                            m_StringBuilder.Append("&");
                        }
                    }
                    this.url = m_StringBuilder.ToString();
                }
            }
        }
    }
}
