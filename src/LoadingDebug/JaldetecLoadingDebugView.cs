/*
 * Repeatedly downloads one URL to measure load reliability. Awake starts the first request, and
 * each success or error callback calls LoadNext again, so requests run one after another until
 * m_debugTimes is passed. Each request is timed from LoadNext to its callback with
 * Time.realtimeSinceStartup. Failures and responses slower than one second raise an error count
 * that is shown next to the attempt count.
 */
using UnityEngine;
using UnityEngine.UI;
using XLoader;

namespace LoadingDebug{
    public class JaldetecLoadingDebugView : MonoBehaviour
    {
        public string m_url = "https://cdn.example/stable/app_android_release/Dll/version";
        public int m_debugTimes = 500;

        private int m_currTimes;
        private int m_errorTimes;
        public Text m_ErrorLog;
        public Text m_CountLog;
        private float m_time;

        public void Awake()
        {
            LoadNext();
        }

        /* 加载下一个数据*/
        public void LoadNext()
        {
            // The count goes up before the check, so with m_debugTimes at 500 the 501st call ends
            // the chain after exactly 500 requests.
            m_currTimes ++;
            if(m_currTimes > m_debugTimes)
            {
                return;
            }
            if(m_CountLog != null)
            {
                m_CountLog.text = "" + m_currTimes + "  " + m_errorTimes + "";
            }
            // This start time is shared with both callbacks, which works because the next request
            // starts only from a callback.
            m_time = Time.realtimeSinceStartup;
            ByteLoader loader = new ByteLoader(this);
            loader.Load(m_url, null, OnLoadingSuccess, OnLoadingError);
        }

        /* 每次请求成功*/
        private void OnLoadingSuccess(ByteLoader loader)
        {
            float newTime = Time.realtimeSinceStartup;
            // A success that takes more than one second, for example 1.3 s, counts as an error and
            // is shown in m_ErrorLog instead of only being logged.
            if(newTime - m_time >1.0f){
                m_errorTimes ++; 
                LogError("Success! time:" + (newTime - m_time));
            }else{
                Log("Success! time:" + (newTime - m_time));
            }
            
            LoadNext();  
        }

        /* 每次请求失败 */
        private void OnLoadingError(ByteLoader loader)
        {
            m_errorTimes ++;
            float newTime = Time.realtimeSinceStartup;
            LogError("Error! time:" + (newTime - m_time));
            LoadNext(); 
        }

        private void LogError(string txt)
        {
            m_ErrorLog.text = txt;
        }

        private void Log(string txt)
        {
            Debug.Log(txt);
        }
    }
}
