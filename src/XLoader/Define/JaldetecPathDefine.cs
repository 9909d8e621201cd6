/*
 * Static settings for the loader: the base CDN URL, the local storage root, and the tag passed to
 * the driver's SetAppTag.
 */
using UnityEngine;

namespace XLoader.Define
{
    public class JaldetecPathDefine
    {
        public static string CDN = "https://downloads.example/stable/android_release";
        public static string LocalPath = Application.persistentDataPath;

        public static string Tag = "";

    }

}
