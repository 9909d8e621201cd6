/*
 * Downloads a URL with Unity's WWW inside a coroutine on the given MonoBehaviour. Run resets the
 * status flags and starts AsyncLoad, which checks progress every frame. An error, or a stall
 * longer than TIMEOUT seconds, goes to OnLoadError, which reruns the load while retries remain and
 * otherwise marks failure. On success the loader keeps the WWW and its bytes, optionally writes
 * the bytes to the save path, and fires the success callback once. Callers either poll the Is*
 * getters or rely on the callbacks.
 */
using System.IO;
using System.Collections;
using UnityEngine;
using System;

namespace XLoader
{ 
    public class ByteLoader
    {
        /// <summary>
        /// Seconds that progress may stay unchanged before an attempt is abandoned.
        /// </summary>
        protected float TIMEOUT = 1;

        protected bool m_idle = true;

        protected MonoBehaviour m_mono;

        protected string m_url;

        protected string m_savePath;

        /// <summary>
        /// Retries left. Starting at 3 means up to four attempts in total.
        /// </summary>
        protected int m_times;

        protected bool m_isDone;

        protected bool m_isSuccess;

        protected bool m_isFail;

        protected float m_progress;

        protected int m_channel;

        protected string m_error;

        protected float m_progressTimeout;

        protected AssetBundle m_assetBundle;

        protected byte[] m_bytes;

        protected WWW m_data;

        protected Texture2D m_texture2d;

        protected Action<ByteLoader> m_onLoadSuccess;

        protected Action<ByteLoader> m_onLoadFail;

        public ByteLoader(MonoBehaviour mono)
        {
            m_mono = mono;
        }

        public int Channel()
        {
            return m_channel;
        }

        public void Load(string url, string savePath = null, Action<ByteLoader> onLoadSuccess = null, Action<ByteLoader> onLoadFail = null)
        {
            m_url = url;
            m_savePath = savePath;
            m_channel = -1;
            m_times = 3;
            m_onLoadFail = onLoadFail;
            m_onLoadSuccess = onLoadSuccess;
            Run();
        }
        public void ReLoad()
        {
            // Resets the retry count but not the callbacks. A callback that has already fired was
            // cleared, so it will not fire again.
            m_times = 3;
            Run();
        }
        public string GetUrl()
        {
            return m_url;
        }

        protected void Run()
        {
            m_progressTimeout = 0;
            m_progress = 0;
            m_idle = false;
            m_isDone = false;
            m_isSuccess = false;
            m_isFail = false;

            m_mono.StartCoroutine(AsyncLoad());
        }

        IEnumerator AsyncLoad()
        {
            m_progressTimeout = 0;

            WWW _loader = new WWW(m_url);
            while (!_loader.isDone)
            {

                float _progress = _loader.progress;
                // m_progress is reset to 0 in Run, so a request that never leaves zero progress
                // also counts toward the stall timeout.
                if (_progress == m_progress)
                {
                    // Each frame adds at most 0.1 s. A single long hitch cannot trigger the
                    // timeout, and a stall needs roughly ten or more frames.
                    m_progressTimeout += Mathf.Min(Time.unscaledDeltaTime, 0.1f);
                    if (m_progressTimeout > TIMEOUT)
                    {
                        // The stalled WWW is disposed before OnLoadError may start a new attempt.
                        _loader.Dispose();

                        OnLoadError(string.Format("(进度超时) Progress:{0} URL:{1}", m_progress, m_url));

                        yield break;
                    }
                }
                else
                {
                    m_progressTimeout = 0;
                }
                m_progress = _progress;
                yield return 0;
            }
            string _error = _loader.error;
            if (!string.IsNullOrEmpty(_error))
            {
                _loader.Dispose();

                OnLoadError(_error);

                yield break;
            }
           
            m_bytes = _loader.bytes;
            // The WWW is kept only on success, because GetText and GetAssetBundle read from it.
            m_data = _loader;
            m_progress = 1;

            OnLoadSuccess();
        }

        public WWW GetData()
        {
            return m_data;
        }
        public string GetText()
        {
            if (m_data != null)
            {
                return m_data.text;
            }
            return null;
        }
        public byte[] GetBytes()
        {
            return m_bytes;
        }
        public AssetBundle GetAssetBundle()
        {
            if (m_data != null)
            {
                return m_data.assetBundle;
            }
            return null;
        }
        /// <summary>
        /// Shared by the stall and error paths. It either reruns the download or, with no retries
        /// left, records the message and fails.
        /// </summary>
        public void OnLoadError(string _error)
        {
            if (m_times > 0)
            {
                m_times--;
                Run();
            }
            else
            {
                m_error = _error;

                m_isFail = true;

                OnLoadFinish();

                if (m_onLoadFail != null)
                {
                    Action<ByteLoader> _func = m_onLoadFail;
                    // Clearing the field before invoking makes the callback one-shot, even if it
                    // calls Load or ReLoad itself.
                    m_onLoadFail = null;
                    _func(this);
                }
            }
        }

        public void OnLoadSuccess()
        {
            m_isSuccess = true;

            // The done and idle flags are set before the file write and the callback, so a
            // callback already sees the finished state.
            OnLoadFinish();

            if (!string.IsNullOrEmpty(m_savePath))
            {
                File.WriteAllBytes(m_savePath,m_bytes);
            }

            if (m_onLoadSuccess != null)
            {
                Action<ByteLoader> _func = m_onLoadSuccess;
                m_onLoadSuccess = null;
                _func(this);
            }
        }

        public void OnLoadFinish()
        {
            m_isDone = true;

            m_idle = true;
        }

        /// <summary>
        /// Drops the downloaded data and flags but keeps the URL and any callbacks that have not
        /// fired.
        /// </summary>
        public void Clear()
        {
            m_idle = true;

            m_isDone = false;

            m_isSuccess = false;

            m_isFail = false;

            m_data = null;
            m_bytes = null;
        }

        public string Error()
        {
            return m_error;
        }

        public float GetProgress()
        {
            return m_progress;
        }

        public bool IsIdle()
        {
            return m_idle;
        }

        public bool IsDone()
        {
            return m_isDone;
        }

        public bool IsSuccess()
        {
            return m_isSuccess;
        }

        public bool IsFail()
        {
            return m_isFail;
        }
    }

}
