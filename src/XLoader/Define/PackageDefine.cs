/*
 * Reads two integer package identifiers from the Android app's metadata through a Java activity
 * class, and caches them in static fields. GetPackageId and GetSubPackageId both call Init, which
 * does the lookup only once. On other platforms, or when a Java call throws, both identifiers stay
 * 0.
 */
using System;
using UnityEngine;

namespace XLoader.Define
{
    public class PackageDefine
    {
        private const string CLASS_FULLNAME = "com.jalrotix.zaldara.JaldetecGameActivity";

        private static bool m_inited = false;
        private static AndroidJavaObject m_jaldetecActivity = null;
        private static int m_packageId;
        private static int m_subPackageId;

        private static void Init()
        {
            if (m_inited)
            {
                return;
            }
            // The flag is set before the lookup, so a failed lookup is never retried and later
            // calls return the cached values, even when they are 0.
            m_inited = true;
            if (Application.platform == RuntimePlatform.Android)
            {
                m_packageId = GetAppMetaData("XM_PACKAGE");
                m_subPackageId = GetAppMetaData("XM_CHANNEL");
            }
        }

        public static int GetPackageId()
        {
            Init();
            return m_packageId;
        }

        public static int GetSubPackageId()
        {
            Init();
            return m_subPackageId;
        }

        private static AndroidJavaObject GetJaldetecActivity()
        {
            try
            {
                if (m_jaldetecActivity == null)
                {
                    AndroidJavaClass jc = new AndroidJavaClass(CLASS_FULLNAME);
                    if (jc != null)
                    {
                        m_jaldetecActivity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                    }
                }
                // Exceptions from the Java bridge are swallowed, and the cached activity is
                // returned either way, even if it is still null.
                return m_jaldetecActivity;
            }
            catch (Exception)
            {
            }
            return m_jaldetecActivity;
        }

        private static int GetAppMetaData(string key)
        {
            try
            {
                if (GetJaldetecActivity() != null)
                {
                    // The value comes from the Java method getAppMetaData on the cached activity;
                    // any exception falls through to the 0 below.
                    return m_jaldetecActivity.Call<int>("getAppMetaData", key);
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }
    }
}
