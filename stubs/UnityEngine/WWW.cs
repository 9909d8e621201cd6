// Stand-in for the Unity engine's WWW (not rebuilt): fetches its URL for real on a background
// thread; a failure or a status outside 2xx is its error.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class WWW : IDisposable
    {
        private readonly HttpWebRequest m_request;
        private volatile bool m_isDone;
        private float m_progress;
        private string m_error;
        private byte[] m_bytes;

        // The request (and with it the proxy in force) is made at once; it is sent on the thread.
        public WWW(string url)
        {
            m_request = (HttpWebRequest)WebRequest.Create(url);
            new Thread(Fetch) { IsBackground = true }.Start();
        }

        public bool isDone { get { return m_isDone; } }
        public float progress { get { return m_progress; } }
        public string error { get { return m_error; } }
        public byte[] bytes { get { return m_bytes; } }
        public string text { get { return m_bytes == null ? null : Encoding.UTF8.GetString(m_bytes); } }

        // Asset bundles are engine data that the stand-in cannot load.
        public AssetBundle assetBundle { get { return null; } }

        private void Fetch()
        {
            try
            {
                using (WebResponse response = m_request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                {
                    MemoryStream data = new MemoryStream();
                    byte[] block = new byte[8192];
                    int read;
                    while ((read = stream.Read(block, 0, block.Length)) > 0)
                    {
                        data.Write(block, 0, read);
                        if (response.ContentLength > 0)
                        {
                            m_progress = (float)data.Length / response.ContentLength;
                        }
                    }
                    m_bytes = data.ToArray();
                }
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                m_error = response != null ? (int)response.StatusCode + " " + response.StatusDescription : e.Message;
            }
            catch (Exception e)
            {
                m_error = e.Message;
            }
            m_progress = 1;
            m_isDone = true;
        }

        public void Dispose()
        {
            m_request.Abort();
        }
    }
}
