// Part of the stand-in for the game's CDN and stats servers: an HTTP server on 127.0.0.1 that hands
// each request to the handler given and then closes the response.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public sealed class LocalServer : IDisposable
{
    private readonly HttpListener m_listener = new HttpListener();

    public readonly string Url;

    /// <param name="port">0 takes a free port.</param>
    public LocalServer(Action<HttpListenerContext> handle, int port = 0)
    {
        if (port == 0)
        {
            port = FreePort();
        }
        Url = "http://127.0.0.1:" + port;
        m_listener.Prefixes.Add(Url + "/");
        m_listener.Start();
        new Thread(() =>
        {
            while (m_listener.IsListening)
            {
                try
                {
                    HttpListenerContext context = m_listener.GetContext();
                    handle(context);
                    context.Response.Close();
                }
                catch (Exception)
                {
                }
            }
        }) { IsBackground = true }.Start();
    }

    // A port on 127.0.0.1 that nothing listens on.
    public static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public static void Reply(HttpListenerContext context, int status, byte[] body)
    {
        context.Response.StatusCode = status;
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body, 0, body.Length);
    }

    public void Dispose()
    {
        m_listener.Close();
    }
}
