/*
 * Reports numbered launch steps to a statistics endpoint as an HTTP request. The query string
 * carries the step, a device ID, the current Unix time and the two package identifiers. Sending
 * goes through HttpClient on a thread-pool worker. On failure the same step is sent again, and the
 * time argument counts down as the retry budget.
 */
using UnityEngine;
using XLoader.Define;

namespace ZallaRio
{

    public class FenneVanApi
    {
        private static bool m_Send = true;

        /// <summary>
        /// The Unix epoch in UTC ticks, so with DateTime.UtcNow the result is Unix seconds on any
        /// device.
        /// </summary>
        private static long UnixTimeTicks = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).Ticks;

        /* 启动资源加载 */
        public const int APP_LAUNCH = 100;
        /* 前5个dll version */
        public const int DLL_VERSION_SUCCESS = 110;
        public const int DLL_SUCCESS = 111;

        public static string API = "https://stats.example/api/npm.php";

        const int GameId = 1101;

        public static int GetTime()
        {
            // Ticks since the Unix epoch are divided by ticks per second, and integer division
            // drops any fraction of a second.
            return (int)((System.DateTime.UtcNow.Ticks - UnixTimeTicks) / System.TimeSpan.TicksPerSecond);
        }

        public static void SendStep(int step, int time = 3)
        {
            // m_Send is a static switch; when it is false, no report is built or sent.
            if (!m_Send)
            {
                return;
            }
            // 设备ID
            string xmdid = DeviceDefine.GetDID();
            int package = PackageDefine.GetPackageId();
            int subPackage = PackageDefine.GetSubPackageId();

            string url = string.Format(
                "{0}?game_id={1}&step={2}&xmdid={3}&time={4}&package={5}&sub_package={6}",
                API, GameId, step, xmdid, GetTime(), package, subPackage);

            UnityEngine.Debug.Log(url);

            HttpClient request = new HttpClient(url);
            request.Send(null,
                (HttpClient _request) =>
                {
                    return;
                },
                (HttpClient _request) =>
                {
                    // With the default time of 3, a step that keeps failing is sent at most four
                    // times: the first attempt plus three retries, each with a fresh timestamp.
                    if (time > 0)
                    {
                        SendStep(step, time - 1);
                    }
                    
                });

        }
    }
}
