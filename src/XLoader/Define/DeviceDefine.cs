/*
 * Provides a device id that persists across runs. Init reads it from PlayerPrefs, and on first run
 * it takes the system's unique device identifier and saves it.
 */
using UnityEngine;

namespace XLoader.Define
{
    public class DeviceDefine
    {
        private const string XM_DID = "XM_DID";
        private static string m_XMDid;

        public static string GetDID()
        {
            // Returns null until Init has run.
            return m_XMDid;
        }

        public static void Init()
        {
            m_XMDid = PlayerPrefs.GetString(XM_DID);
            if (string.IsNullOrEmpty(m_XMDid))
            {
                m_XMDid = SystemInfo.deviceUniqueIdentifier;
                PlayerPrefs.SetString(XM_DID, m_XMDid);
                PlayerPrefs.Save();
            }
        }

    }
}
