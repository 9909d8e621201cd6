// Stand-in for the game's CDN and stats servers (outside this project). It packs the DLLs named to
// it into one package in PackageReader's format, compresses it with the project's LZMAUtils and
// serves /Dll/version (the package's md5) and /Dll/<md5>; a request to the stats path is printed
// with its query and answered 200.
//   mono Server.exe PORT DLL...
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using XLoader;

public class CdnServer
{
    public const string StatsPath = "/api/npm.php";

    public readonly string Version;

    // The path and query of every request, in order.
    public readonly List<string> Requests = new List<string>();

    // The compressed package that /Dll/<md5> serves.
    public readonly byte[] Package;

    public CdnServer(IList<string> dllPaths)
    {
        Package = LZMAUtils.CompressBytesLZMA(Pack(dllPaths));
        Version = string.Concat(MD5.Create().ComputeHash(Package).Select(b => b.ToString("x2")));
    }

    // An int count, then each file's name and the offset of its data; at each offset an int length
    // and the bytes. Ints are little-endian.
    public static byte[] Pack(IList<string> paths)
    {
        byte[][] names = paths.Select(path => Encoding.UTF8.GetBytes(Path.GetFileName(path))).ToArray();
        byte[][] files = paths.Select(File.ReadAllBytes).ToArray();
        int offset = 4 + names.Sum(name => 8 + name.Length);
        MemoryStream package = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(package);
        writer.Write(files.Length);
        for (int i = 0; i < files.Length; i++)
        {
            writer.Write(names[i].Length);
            writer.Write(names[i]);
            writer.Write(offset);
            offset += 4 + files[i].Length;
        }
        foreach (byte[] file in files)
        {
            writer.Write(file.Length);
            writer.Write(file);
        }
        return package.ToArray();
    }

    public void Handle(HttpListenerContext context)
    {
        string path = context.Request.Url.AbsolutePath;
        lock (Requests)
        {
            Requests.Add(context.Request.Url.PathAndQuery);
        }
        if (path == "/Dll/version")
        {
            LocalServer.Reply(context, 200, Encoding.ASCII.GetBytes(Version));
        }
        else if (path == "/Dll/" + Version)
        {
            LocalServer.Reply(context, 200, Package);
        }
        else
        {
            if (path == StatsPath)
            {
                Console.WriteLine("stats: " + context.Request.HttpMethod + " " + context.Request.Url.Query);
            }
            LocalServer.Reply(context, path == StatsPath ? 200 : 404, new byte[0]);
        }
    }

    public static void Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.WriteLine("usage: mono Server.exe PORT DLL...");
            Environment.Exit(2);
        }
        CdnServer cdn = new CdnServer(args.Skip(1).ToList());
        LocalServer server = new LocalServer(cdn.Handle, int.Parse(args[0]));
        Console.WriteLine("CDN root " + server.Url + ", stats " + server.Url + StatsPath + ", version " + cdn.Version);
        Thread.Sleep(Timeout.Infinite);
    }
}
