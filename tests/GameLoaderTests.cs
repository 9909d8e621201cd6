/*
 * Runs the boot scene's loader against a local CdnServer and checks what it leaves behind. Each
 * test points the CDN root, the stats API and the local path at this machine through Start, runs
 * frames with Frames.RunUntil, then inspects the files under the temp folder, the server's request
 * log and the console. Wrapping handlers change single answers (a malformed version, a half
 * package) and pass every other request on to cdn.Handle. The branch theory sends every request
 * through a proxy on a closed port, so no request leaves the machine.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using XLoader.Define;
using ZallaRio;
using Xunit;

public class GameLoaderTests
{
    /// <summary>
    /// Driver.dll must sit beside the test assembly; it is packed and served as the game DLL.
    /// </summary>
    private static readonly string DriverDll = Path.Combine(Path.GetDirectoryName(typeof(GameLoaderTests).Assembly.Location), "Driver.dll");

    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own empty local path.
    /// </summary>
    private readonly string m_localPath = Frames.TempDir();

    [Fact]
    public void StartUpdatesTheDllAndLaunchesTheGame()
    {
        CdnServer cdn = new CdnServer(new[] { DriverDll });
        using (LocalServer server = new LocalServer(cdn.Handle))
        {
            TextWriter console = Console.Out;
            StringWriter log = new StringWriter();
            // Synchronized because the server thread also writes stats lines to the console while
            // frames run here.
            Console.SetOut(TextWriter.Synchronized(log));
            try
            {
                GameLoader loader = Start(server.Url);
                // The stats request carrying step=111 marks the launch; the asserts below rely on
                // it having landed.
                Assert.True(Frames.RunUntil(() => Asked(cdn).Contains("step=111")));
                Assert.Equal(cdn.Version, File.ReadAllText(m_localPath + "/Dll/version"));
                Assert.True(File.Exists(m_localPath + "/Loading/" + cdn.Version));
                // The cached file holds the uncompressed Pack output, not the compressed bytes the
                // server sent.
                Assert.Equal(CdnServer.Pack(new[] { DriverDll }), File.ReadAllBytes(m_localPath + "/Dll/" + cdn.Version));
                Assert.Null(loader.gameObject.GetComponent<GameLoader>());
                // Only safe to read as the Driver because the line above proved the GameLoader is
                // gone from the object.
                Assert.Equal("Driver", loader.gameObject.GetComponent<MonoBehaviour>().GetType().Name);
                // The tag is logged empty; "\r" is stripped because the console's newline may be
                // "\r\n".
                Assert.Contains("Driver.SetAppTag: \n", log.ToString().Replace("\r", ""));
                Assert.Contains("Driver.SetCDNPath: " + server.Url, log.ToString());
                Assert.Contains("Driver.GameStartUp", log.ToString());
                Assert.Null(GameObject.Find("PreLoadingUI@Loading"));
                Assert.Contains("step=100", Asked(cdn));
                Assert.Contains("step=110", Asked(cdn));
            }
            finally
            {
                Console.SetOut(console);
            }
        }
    }

    [Fact]
    public void SecondStartLaunchesFromTheCacheAndAShortVersionIsAskedAgain()
    {
        CdnServer cdn = new CdnServer(new[] { DriverDll });
        int versions = 0;
        using (LocalServer server = new LocalServer(context =>
        {
            // Interlocked because the count is raised on the server thread; only the second
            // version request gets the malformed answer.
            if (context.Request.Url.AbsolutePath == "/Dll/version" && Interlocked.Increment(ref versions) == 2)
            {
                LocalServer.Reply(context, 200, Encoding.ASCII.GetBytes("not-an-md5"));
                return;
            }
            cdn.Handle(context);
        }))
        {
            GameLoader first = Start(server.Url);
            Assert.True(Frames.RunUntil(() => first.gameObject.GetComponent<GameLoader>() == null));
            GameLoader second = Start(server.Url);
            Assert.True(Frames.RunUntil(() => second.gameObject.GetComponent<GameLoader>() == null));
            Assert.True(Frames.RunUntil(() => Steps(cdn, 110) == 2 && Steps(cdn, 111) == 1));
            // First start asks once, second start gets "not-an-md5" and asks again: 3 in all, with
            // one package download.
            Assert.Equal(3, versions);
            Assert.Single(Asked(cdn).Split('\n'), path => path == "/Dll/" + cdn.Version);
        }
    }

    [Fact]
    public void ATruncatedPackageIsDownloadedAgainAndOnlyTheWholeOneIsLaunched()
    {
        CdnServer cdn = new CdnServer(new[] { DriverDll });
        int packages = 0;
        using (LocalServer server = new LocalServer(context =>
        {
            if (context.Request.Url.AbsolutePath == "/Dll/" + cdn.Version && Interlocked.Increment(ref packages) == 1)
            {
                // The first package request gets the first half of the compressed bytes and a 200
                // status.
                LocalServer.Reply(context, 200, cdn.Package.Take(cdn.Package.Length / 2).ToArray());
                return;
            }
            cdn.Handle(context);
        }))
        {
            GameLoader loader = Start(server.Url);
            Assert.True(Frames.RunUntil(() => loader.gameObject.GetComponent<GameLoader>() == null));
            Assert.True(Frames.RunUntil(() => Steps(cdn, 111) == 1));
            Assert.Equal(2, packages);
            Assert.Equal(CdnServer.Pack(new[] { DriverDll }), File.ReadAllBytes(m_localPath + "/Dll/" + cdn.Version));
        }
    }

    [Theory]
    [InlineData("btn_trunk", "https://cdn.example/beta/app_android_trunk")]
    [InlineData("btn_release", "https://cdn.example/stable/app_android_release")]
    [InlineData("btn_releaseInner", "http://inner.example:81/release/Android/")]
    public void BranchButtonSetsItsRootRemovesThePickerAndStartsTheUpdate(string button, string root)
    {
        // Nothing listens here: the branch's own root and the stats are asked of this machine and fail.
        string closed = "http://127.0.0.1:" + LocalServer.FreePort();
        // Saved to be restored in finally; the proxy makes the InlineData hosts resolve to the
        // closed port.
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = new WebProxy(closed);
        GameLoader loader = Start(closed);
        // Set before any frame has run, so GameLoader.Start, run on the first frame, still sees
        // it.
        loader.m_showBranch = true;
        try
        {
            Assert.True(Frames.RunUntil(() => GameObject.Find("BranchUI@Loading(Clone)") != null));
            // On placeholder art, Transform.Find and GetComponent make the named child and its
            // Button when they are missing.
            GameObject.Find("BranchUI@Loading(Clone)").transform.Find(button).GetComponent<Button>().onClick.Invoke();
            Assert.Equal(root, JaldetecPathDefine.CDN);
            Assert.Null(GameObject.Find("BranchUI@Loading(Clone)"));
            Assert.Same(loader, GameLoader.Instance);
            Assert.True(Directory.Exists(m_localPath + "/Loading"));
        }
        finally
        {
            // The scene list and the loading view are static, so they are cleared for the next
            // test.
            UnityEngine.Object.Destroy(loader.gameObject);
            LoadingView.Destory();
            WebRequest.DefaultWebProxy = proxy;
        }
    }

    // The boot scene, with the CDN root, the stats and the local data pointed at this machine.
    private GameLoader Start(string root)
    {
        JaldetecPathDefine.CDN = root;
        JaldetecPathDefine.LocalPath = m_localPath;
        FenneVanApi.API = root + CdnServer.StatsPath;
        // Always false; a test that wants the picker sets m_showBranch on the returned loader.
        return Player.LoadBootScene(false);
    }

    // A step that has not landed when its server stops is resent to the next test's server, so a
    // test that launches ends only when its steps have landed.
    private static int Steps(CdnServer cdn, int step)
    {
        // The trailing "&" keeps step=110 from also counting a query holding step=1100.
        return Asked(cdn).Split('\n').Count(path => path.Contains("step=" + step + "&"));
    }

    private static string Asked(CdnServer cdn)
    {
        // Requests is appended on the server thread under the same lock.
        lock (cdn.Requests)
        {
            return string.Join("\n", cdn.Requests);
        }
    }
}
