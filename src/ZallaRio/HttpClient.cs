/*
 * Performs HTTP requests on thread-pool workers with HttpWebRequest. It posts either a body from
 * the caller or the form pairs collected with SetData. Timeout, ContentType, Method and an
 * optional proxy are stored on the instance and applied to every request that Send creates; the
 * setters also update a request that is already in flight. When a request finishes,
 * GetResponseData returns the response text and GetErrorCode returns 0, an HTTP status, or -1.
 * Both callbacks run on the worker thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ZallaRio
{
    /*
     * 简单的http请求
     */
    public class HttpClient
    {
        string m_url;		//请求地址
        string m_ret;		//返回数据
        string m_webError;  //网络错误信息
        int m_errorCode;    //错误码 
        /// <summary>
        /// The timeout is in milliseconds, as HttpWebRequest.Timeout expects, so 3000 means three
        /// seconds.
        /// </summary>
        int m_timeout = 3000; //超时
        string m_contentType = "application/x-www-form-urlencoded"; //数据编码方式
        string m_method = "POST"; //请求方式
        Dictionary<string, string> m_data; //发送数据
        /// <summary>
        /// This field is set only while a Send worker is running. The property setters use it to
        /// reach a request in flight, and the finally block clears it.
        /// </summary>
        HttpWebRequest m_httpRequest = null;
        WebProxy m_proxy = null; //代理主机

        //构造函数
        public HttpClient(string url)
        {
            m_url = url;
            m_data = new Dictionary<string, string>();
        }

        //设置下代理主机
        public void SetWebProxy(string host, int port = 80)
        {
            // Kept like the settings below and given to each request that Send makes.
            m_proxy = new WebProxy(host, port);
        }

        /**
         * 下面参数是以下第一次设置后永久生效的
         **/
        //设置超时时间
        public int Timeout
        {
            get { return m_timeout; }
            set
            {
                m_timeout = value;
                if (m_httpRequest != null)
                {
                    m_httpRequest.Timeout = m_timeout;
                }
            }
        }

        //设置内容编码方式
        public string ContentType
        {
            get { return m_contentType; }
            set
            {
                m_contentType = value;
                if (m_httpRequest != null)
                {
                    m_httpRequest.ContentType = m_contentType;
                }
            }
        }

        //设置请求方式
        public string Method
        {
            get { return m_method; }
            set
            {
                m_method = value;
                if (m_httpRequest != null)
                {
                    m_httpRequest.Method = m_method;
                }
            }
        }

        //发送请求
        public void Send(string data, Action<HttpClient> callback, Action<HttpClient> errorHandler)
        {
            // The lambda captures data directly; the data passed as the work-item state is not
            // read.
            ThreadPool.QueueUserWorkItem(
                new WaitCallback(
                (object state) =>
                {
                    m_httpRequest = (HttpWebRequest)WebRequest.Create(m_url);
                    m_httpRequest.Timeout = m_timeout;
                    m_httpRequest.ContentType = m_contentType;
                    m_httpRequest.Method = m_method;
                    // Turning off Expect: 100-continue sends the body at once instead of waiting
                    // for the server's interim reply.
                    m_httpRequest.ServicePoint.Expect100Continue = false;
                    if (m_proxy != null)
                    {
                        m_httpRequest.Proxy = m_proxy;
                    }
                    //发送
                    if (data == null)
                    {
                        // A null body falls back to the SetData pairs, so {a:1, b:2} becomes
                        // a=1&b=2; an empty dictionary gives an empty body.
                        data = DataToString();
                    }
                    byte[] sendDatas = Encoding.UTF8.GetBytes(data);
                        m_httpRequest.ContentLength = sendDatas.Length;
                    //结果
                    Stream stream = null;
                    WebResponse resp = null;
                    StreamReader sr = null;
                    try
                    {
                        // With an empty body no request stream is opened, and ContentLength has
                        // already been set to 0 above.
                        if (sendDatas.Length > 0)
                        {
                            stream = m_httpRequest.GetRequestStream();
                            stream.Write(sendDatas, 0, sendDatas.Length);
                            stream.Close();
                            stream = null;
                        }
                        resp = m_httpRequest.GetResponse();
                        stream = resp.GetResponseStream();
                        sr = new StreamReader(stream);
                        m_ret = sr.ReadToEnd();
                    }
                    catch (Exception ex)
                    {

                        if (ex is WebException)
                        {
                            // A WebException carries a response for HTTP errors, so a 404 gives
                            // 404. Timeouts and connection failures have no response, so the code
                            // becomes -1.
                            HttpWebResponse response = ((ex as WebException).Response as HttpWebResponse);
                            m_errorCode = response != null ? (int)response.StatusCode : -1;
                        }
                        else
                        {
                            m_errorCode = -1;
                        }
                        // The handler may be null, as it is with Send(callback). The return skips
                        // the success path, and the finally block still runs.
                        if (errorHandler != null)
                        {
                            errorHandler(this);
                        }
                        return;
                    }
                    finally
                    {
                        if (sr != null)
                        {
                            sr.Close();
                        }
                        sr = null;
                        if (stream != null)
                        {
                            stream.Close();
                        }
                        stream = null;
                        if (resp != null)
                        {
                            resp.Close();
                        }
                        resp = null;
                        // Aborting after the read releases the connection. Clearing the field
                        // keeps later property setters from touching a finished request.
                        if (m_httpRequest != null)
                        {
                            m_httpRequest.Abort();
                        }
                        m_httpRequest = null;

                    }
                    // This is reached only on success and after cleanup; m_ret holds the body read
                    // above.
                    m_errorCode = 0;
                    callback(this);    
                }), data);
        }

        private void OnResponseError(Exception _error)
        {
        }

        public string GetResponseData()
        {
            return m_ret;
        }

        //发送请求 使用默认方式发送
        public void Send(Action<HttpClient> callback)
        {
            // The pairs are turned into a string here on the calling thread, and no error handler
            // is passed, so a failure only changes the error code.
            Send(DataToString(), callback, null);
        }

        //获取返回错误码
        public int GetErrorCode()
        {
            return m_errorCode;
        }

        //将数据集合转化为字符串
        private string DataToString()
        {
            // Keys and values are joined without URL encoding, so they must already be valid in a
            // form body.
            StringBuilder sb = new StringBuilder();
            int i = 0;
            foreach (KeyValuePair<string, string> item in m_data)
            {
                if (i == 0)
                {
                    sb.AppendFormat("{0}={1}", item.Key, item.Value);
                }
                else
                {
                    sb.AppendFormat("&{0}={1}", item.Key, item.Value);
                }
                i++;
            }
            return sb.ToString();
        }

        //设置数据
        public void SetData(string _key, string _data)
        {
            // Assigning through the indexer means a repeated key replaces its earlier value
            // instead of throwing.
            m_data[_key] = _data;
        }

        //清除数据
        public void Clear()
        {
            m_data.Clear();
        }
    }
}
