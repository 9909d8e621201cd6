/*
 * Checks that XMByteLoader downloads from a local HTTP server into a save path and calls back,
 * with VelriVoMgr driven from a MonoBehaviour's Update. The loader is given a URL, a save path and
 * callbacks, and the test pumps frames until a callback fires. One case also checks that a 404
 * leaves no file behind.
 */
using System.IO;
using UnityEngine;
using VelriVo;
using Xunit;

public class VelriVoTests
{
    // The game's part: the manager is updated each frame.
    private class Game : MonoBehaviour
    {
        void Update()
        {
            VelriVoMgr.GetInst().Update();
        }
    }

    public VelriVoTests()
    {
        // xUnit builds a new instance for each test, so every test gets its own game object whose
        // Update pumps the manager.
        new GameObject("game").AddComponent<Game>();
    }

    // A server that gives no length sends the file in chunks until the stream ends.
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void DownloadsAFileWholeIntoItsSavePath(bool withoutALength)
    {
        byte[] file = new byte[5000];
        // The fixed seed makes the 5000 bytes the same on every run, so a failure can be repeated.
        new System.Random(3).NextBytes(file);
        using (LocalServer server = new LocalServer(context =>
        {
            if (!withoutALength)
            {
                LocalServer.Reply(context, 200, file);
                return;
            }
            // With SendChunked set and no reply helper, no Content-Length is sent, so the loader
            // must read until the stream ends.
            context.Response.SendChunked = true;
            context.Response.OutputStream.Write(file, 0, file.Length);
        }))
        {
            string savePath = Path.Combine(Frames.TempDir(), "game.bytes");
            XMByteLoader loaded = null;
            new XMByteLoader().Load(server.Url + "/game.bytes", savePath, loader => loaded = loader);
            Assert.True(Frames.RunUntil(() => loaded != null));
            Assert.Equal(file, File.ReadAllBytes(savePath));
        }
    }

    [Fact]
    public void NotFoundFailsAndWritesNoFile()
    {
        using (LocalServer server = new LocalServer(context => LocalServer.Reply(context, 404, new byte[0])))
        {
            string savePath = Path.Combine(Frames.TempDir(), "game.bytes");
            XMByteLoader failed = null;
            // Success callback is null and the failure callback is the fourth argument.
            new XMByteLoader().Load(server.Url + "/missing", savePath, null, loader => failed = loader);
            Assert.True(Frames.RunUntil(() => failed != null));
            Assert.False(File.Exists(savePath));
        }
    }
}
