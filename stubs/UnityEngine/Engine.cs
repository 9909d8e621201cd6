// Stand-in for the Unity engine (not rebuilt): the small types, the player's settings and storage,
// the log, and the Android bridge, with only the members that src/ and the start call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Mathf
    {
        public static float Min(float a, float b)
        {
            return Math.Min(a, b);
        }

        public static float Max(float a, float b)
        {
            return Math.Max(a, b);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public enum RuntimePlatform
    {
        Android = 11,
        LinuxPlayer = 13,
    }

    public static class Application
    {
        // Where the player on Linux keeps it: the user's config folder.
        public static string persistentDataPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "XLoader"); }
        }

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }
    }

    public static class SystemInfo
    {
        // A hash of this machine's id, as the player on Linux gives.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string machine = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(machine));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }

    // Kept as one "key<TAB>value" line each in a file under persistentDataPath.
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> s_values;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        private static Dictionary<string, string> Values
        {
            get
            {
                if (s_values == null)
                {
                    s_values = !File.Exists(FilePath) ? new Dictionary<string, string>() : File.ReadAllLines(FilePath)
                        .Select(line => line.Split(new[] { '\t' }, 2)).Where(pair => pair.Length == 2)
                        .ToDictionary(pair => pair[0], pair => pair[1]);
                }
                return s_values;
            }
        }

        public static string GetString(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : "";
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        public static void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllLines(FilePath, Values.Select(pair => pair.Key + "\t" + pair.Value));
        }
    }

    public static class Resources
    {
        // No assets ship with the stand-in: every path loads blank placeholder art, named as the
        // asset would be.
        public static T Load<T>(string path) where T : Object
        {
            return new GameObject(Path.GetFileName(path), false) { m_placeholder = true } as T;
        }
    }

    // Off Android there is no Java VM: every call into Java fails, as the callers expect there.
    public class AndroidJavaObject
    {
        public T Call<T>(string methodName, params object[] args)
        {
            throw new NotSupportedException("No Java VM off Android: " + methodName);
        }

        public T GetStatic<T>(string fieldName)
        {
            throw new NotSupportedException("No Java VM off Android: " + fieldName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
        {
        }
    }
}
