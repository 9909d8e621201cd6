/*
 * Tests HttpClient and FenneVanApi against a local server or a bare TCP listener. HttpClient
 * gathers form fields, posts them, and calls back with the answer or the error status. It can also
 * be pointed at a proxy before sending. FenneVanApi.SendStep posts a step with the game and device
 * ids in the query, and retries on failure. The static API address is set by each step test before
 * it sends.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using XLoader.Define;
using ZallaRio;
using Xunit;

public class ZallaRioTests
{
    [Fact]
    public void HttpClientPostsItsDataAndHandsOnTheAnswer()
    {
        // Set on the server's thread and read only after the success callback has fired.
        string contentType = null, body = null;
        using (LocalServer server = new LocalServer(context =>
        {
            contentType = context.Request.ContentType;
            body = new StreamReader(context.Request.InputStream).ReadToEnd();
            LocalServer.Reply(context, 200, System.Text.Encoding.UTF8.GetBytes("ok"));
        }))
        {
            HttpClient request = new HttpClient(server.Url + "/api");
            request.SetData("game_id", "1101");
            request.SetData("step", "100");
            HttpClient answered = null;
            // Send takes the data first, then success and failure callbacks; with null data the
            // fields from SetData are sent.
            request.Send(null, client => answered = client, client => { });
            Assert.True(Frames.RunUntil(() => answered != null));
            Assert.Equal("ok", answered.GetResponseData());
            Assert.Equal("application/x-www-form-urlencoded", contentType);
            // Fields are form-encoded in the order they were set.
            Assert.Equal("game_id=1101&step=100", body);
        }
    }

    [Fact]
    public void HttpClientHandsAFailureItsStatus()
    {
        using (LocalServer server = new LocalServer(context => LocalServer.Reply(context, 404, new byte[0])))
        {
            HttpClient failed = null;
            new HttpClient(server.Url + "/missing").Send("", client => { }, client => failed = client);
            Assert.True(Frames.RunUntil(() => failed != null));
            // GetErrorCode returns the HTTP status of the failed reply.
            Assert.Equal(404, failed.GetErrorCode());
        }
    }

    [Fact]
    public void HttpClientGoesThroughTheProxySetBeforeSend()
    {
        // Port 0 lets the system pick a free port, read back from LocalEndpoint.
        TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        try
        {
            // The host is never resolved; the connection goes to the proxy, which sees the full
            // URL.
            HttpClient request = new HttpClient("http://stats.example/api/npm.php?step=100");
            request.SetWebProxy("127.0.0.1", ((IPEndPoint)proxy.LocalEndpoint).Port);
            request.Send("", client => { }, client => { });
            // The listener was started before Send, so the client's connection waits in its queue
            // until it is accepted here.
            Task<TcpClient> asked = proxy.AcceptTcpClientAsync();
            Assert.True(asked.Wait(10000));
            // A request made through a proxy carries the absolute URL in its request line.
            Assert.Equal("POST http://stats.example/api/npm.php?step=100 HTTP/1.1", new StreamReader(asked.Result.GetStream()).ReadLine());
        }
        finally
        {
            proxy.Stop();
        }
    }

    [Fact]
    public void SendStepReportsTheStepWithItsIds()
    {
        string method = null;
        NameValueCollection query = null;
        using (LocalServer server = new LocalServer(context =>
        {
            method = context.Request.HttpMethod;
            query = context.Request.QueryString;
            LocalServer.Reply(context, 200, new byte[0]);
        }))
        {
            FenneVanApi.API = server.Url + CdnServer.StatsPath;
            // Init must run before SendStep so that xmdid carries a device id.
            DeviceDefine.Init();
            FenneVanApi.SendStep(FenneVanApi.APP_LAUNCH);
            Assert.True(Frames.RunUntil(() => query != null));
            // The time field is checked to within five seconds of now, to allow for a slow run.
            long unixNow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.Equal("POST", method);
            // APP_LAUNCH is sent as step 100, with game id 1101.
            Assert.Equal("1101", query["game_id"]);
            Assert.Equal("100", query["step"]);
            Assert.Equal(DeviceDefine.GetDID(), query["xmdid"]);
            Assert.InRange(long.Parse(query["time"]), unixNow - 5, unixNow + 5);
            Assert.Equal("0", query["package"]);
            Assert.Equal("0", query["sub_package"]);
        }
    }

    [Fact]
    public void SendStepIsSentFourTimesInAllWhenTheServerFails()
    {
        int requests = 0;
        using (LocalServer server = new LocalServer(context => { Interlocked.Increment(ref requests); LocalServer.Reply(context, 500, new byte[0]); }))
        {
            FenneVanApi.API = server.Url + CdnServer.StatsPath;
            FenneVanApi.SendStep(FenneVanApi.DLL_SUCCESS);
            // Four requests are one first try plus three retries after 500 replies.
            Assert.True(Frames.RunUntil(() => requests == 4));
            // Waits a second more to show that no fifth request is made.
            Thread.Sleep(1000);
            Assert.Equal(4, requests);
        }
    }
}
