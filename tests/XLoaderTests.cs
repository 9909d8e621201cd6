/*
 * Tests the XLoader pieces: ByteLoader downloads with retries, LZMA compression round trips for
 * bytes and files, PackageReader reads a packed set of files, and DeviceDefine picks a device id.
 * Downloads go to a local server and are awaited by pumping frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using XLoader;
using XLoader.Define;
using Xunit;

public class XLoaderTests
{
    [Fact]
    public void ByteLoaderSavesAServedFileAndHandsItOn()
    {
        byte[] body = Encoding.UTF8.GetBytes("0123456789abcdef0123456789abcdef");
        using (LocalServer server = new LocalServer(context => LocalServer.Reply(context, 200, body)))
        {
            string savePath = Path.Combine(Frames.TempDir(), "version");
            ByteLoader loaded = null;
            // Frames.Host() supplies the host object the loader runs on; the loader hands itself
            // to the callback, and the test reads its text and bytes from it.
            new ByteLoader(Frames.Host()).Load(server.Url + "/Dll/version", savePath, loader => loaded = loader);
            Assert.True(Frames.RunUntil(() => loaded != null));
            Assert.Equal("0123456789abcdef0123456789abcdef", loaded.GetText());
            Assert.Equal(body, loaded.GetBytes());
            Assert.Equal(body, File.ReadAllBytes(savePath));
        }
    }

    [Fact]
    public void ByteLoaderAsksThreeTimesMoreThenFails()
    {
        int requests = 0;
        using (LocalServer server = new LocalServer(context => { Interlocked.Increment(ref requests); LocalServer.Reply(context, 404, new byte[0]); }))
        {
            ByteLoader failed = null;
            // A null save path means nothing is written; only the failure callback is given.
            new ByteLoader(Frames.Host()).Load(server.Url + "/missing", null, null, loader => failed = loader);
            Assert.True(Frames.RunUntil(() => failed != null));
            // Four requests are one first try plus three more before the failure callback fires,
            // and the error text carries the 404 status.
            Assert.Equal(4, requests);
            Assert.Contains("404", failed.Error());
        }
    }

    [Fact]
    public void LzmaGivesFilesAndBytesBackWhole()
    {
        byte[] data = new byte[20000];
        new System.Random(7).NextBytes(data);
        // Zeroing the middle 10000 bytes puts a long run that compresses well between stretches of
        // random data, so both kinds go through the codec.
        Array.Clear(data, 5000, 10000);
        Assert.Equal(data, LZMAUtils.DecompressBytesLZMA(LZMAUtils.CompressBytesLZMA(data)));

        string dir = Frames.TempDir();
        File.WriteAllBytes(dir + "/game.dll", data);
        // The file form writes the compressed package to disk, and the next call unpacks it to a
        // third path.
        LZMAUtils.CompressFileLZMA(dir + "/game.dll", dir + "/package");
        LZMAUtils.DecompressFileLZMA(dir + "/package", dir + "/unpacked");
        Assert.Equal(data, File.ReadAllBytes(dir + "/unpacked"));
    }

    [Fact]
    public void LzmaGivesNullForBytesThatAreNotLzma()
    {
        // 64 bytes of 0xFF are not an LZMA stream, so decompression gives null and sets the static
        // error message.
        Assert.Null(LZMAUtils.DecompressBytesLZMA(Enumerable.Repeat((byte)0xFF, 64).ToArray()));
        Assert.NotEmpty(LZMAUtils.LastDecompressFileErrorMsg);
    }

    [Fact]
    public void PackageReaderListsAndReadsEachFile()
    {
        string dir = Frames.TempDir();
        File.WriteAllBytes(dir + "/Game.dll", new byte[] { 1, 2, 3 });
        File.WriteAllBytes(dir + "/Lib.dll", new byte[] { 4, 5 });
        // CdnServer.Pack builds the package bytes that the reader parses from a memory stream.
        PackageReader reader = new PackageReader(new MemoryStream(CdnServer.Pack(new[] { dir + "/Game.dll", dir + "/Lib.dll" })));

        List<PackageFile> heads = reader.ReadFileHeads();
        // Heads come back in packing order, named without their directory.
        Assert.Equal(new[] { "Game.dll", "Lib.dll" }, heads.Select(head => head.filePath));
        // The second file is read before the first, showing that ReadFile seeks by the given
        // offset and does not read in sequence.
        Assert.Equal(new byte[] { 4, 5 }, reader.ReadFile(heads[1].bytesOffset));
        Assert.Equal(new byte[] { 1, 2, 3 }, reader.ReadFile(heads[0].bytesOffset));
    }

    [Fact]
    public void DeviceIdKeptInPlayerPrefsWinsElseTheDevicesIsKept()
    {
        // A value already stored under XM_DID is returned over the device's own id.
        PlayerPrefs.SetString("XM_DID", "kept-id");
        DeviceDefine.Init();
        Assert.Equal("kept-id", DeviceDefine.GetDID());

        PlayerPrefs.DeleteKey("XM_DID");
        DeviceDefine.Init();
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, DeviceDefine.GetDID());
        // With no stored value, the device id is used and saved under XM_DID for later runs.
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, PlayerPrefs.GetString("XM_DID"));
    }
}
