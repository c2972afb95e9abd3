using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AlleTro;
using UnityEngine;
using Xunit;

/// <summary>
/// Starts the web script replacement on a free loopback port, serving sheets that it writes.
/// </summary>
public class WebScriptServer : IDisposable
{
    /// <summary>
    /// A server is started only on url, so requests to closedUrl find nothing listening.
    /// </summary>
    public readonly string url = "http://127.0.0.1:" + FreePort() + "/";
    public readonly string closedUrl = "http://127.0.0.1:" + FreePort() + "/";
    private readonly string sheets = Path.Combine(Path.GetTempPath(), "sheets" + Guid.NewGuid().ToString("N"));

    public WebScriptServer()
    {
        Directory.CreateDirectory(Path.Combine(sheets, "book"));
        // Leaf Two has a space, and Q&A+#1% and the password hold characters that a query string
        // treats specially; the server finds the file and accepts the password only if they arrive
        // unchanged.
        File.WriteAllText(Path.Combine(sheets, "book", "Leaf1.csv"), "name,level\nAda,3\nBob,1\n");
        File.WriteAllText(Path.Combine(sheets, "book", "Leaf Two.csv"), "name\nCleo\n");
        File.WriteAllText(Path.Combine(sheets, "book", "Q&A+#1%.csv"), "name\nDan\n");
        // Background thread, so the endless accept loop does not keep the test process alive.
        new Thread(() => WebScript.Program.Main(new[] { url, sheets, "s&cret+#%" })) { IsBackground = true }.Start();
        // Waits up to 100 tries of 50 ms, about five seconds, until the listener accepts a TCP
        // connection.
        for (int tries = 0; tries < 100; tries++)
        {
            try
            {
                new TcpClient("127.0.0.1", new Uri(url).Port).Dispose();
                break;
            }
            catch (SocketException)
            {
                Thread.Sleep(50);
            }
        }
    }

    private static int FreePort()
    {
        // Port 0 lets the system pick a free port; the listener is stopped so the number can be
        // handed on.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint) listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        Directory.Delete(sheets, true);
    }
}

public class SheetTests : IClassFixture<WebScriptServer>, IDisposable
{
    private const string Leaf1 = "[{\"name\":\"Ada\",\"level\":\"3\"},{\"name\":\"Bob\",\"level\":\"1\"}]";
    private readonly string run = Guid.NewGuid().ToString("N");
    private readonly WebScriptServer server;

    public SheetTests(WebScriptServer server)
    {
        this.server = server;
    }

    private GoogleSpreadsheet Sheet(string name, string webServiceUrl)
    {
        GoogleSpreadsheet sheet = GoogleSpreadsheet.GetInstance(name + run);
        sheet.webServiceUrl = webServiceUrl;
        sheet.spreadsheetId = "book";
        sheet.worksheetName = "Leaf1";
        sheet.password = "s&cret+#%";
        return sheet;
    }

    /// <summary>
    /// The rows that GetData hands on, "error" for the error callback, null for no callback.
    /// </summary>
    private static string Load(GoogleSpreadsheet sheet, string workSheetName = "")
    {
        string rows = null;
        sheet.GetData(data => rows = data.ToJsonString(), () => rows = "error", workSheetName);
        // FrameLoop.Run returns only when no coroutine is left, so whatever GetData started has
        // finished.
        FrameLoop.Run();
        return rows;
    }

    private static string CachePath(GoogleSpreadsheet sheet)
    {
        return Path.Combine(Application.temporaryCachePath, sheet.name + "_Leaf1.dat");
    }

    private static void Bundle(GoogleSpreadsheet from, GoogleSpreadsheet to)
    {
        Directory.CreateDirectory("Resources");
        // Resources.Load finds <name>_Leaf1.* in any Resources folder below the working folder, so
        // this copy makes the cache look bundled for the sheet named to.
        File.Copy(CachePath(from), Path.Combine("Resources", to.name + "_Leaf1.bytes"));
    }

    public void Dispose()
    {
        foreach (string file in Directory.GetFiles(Application.temporaryCachePath, "*" + run + "*"))
        {
            File.Delete(file);
        }
        if (Directory.Exists("Resources"))
        {
            Directory.Delete("Resources", true);
        }
    }

    [Fact]
    public void GetDataHandsOnTheServedRowsAndCachesThem()
    {
        GoogleSpreadsheet sheet = Sheet("Online", server.url);
        // Cells come back as strings in CSV column order, so level 3 is "3".
        Assert.Equal(Leaf1, Load(sheet));
        Assert.Equal(Leaf1, sheet.GetTempData().ToJsonString());
        Assert.Equal("[{\"name\":\"Cleo\"}]", Load(sheet, "Leaf Two"));
        Assert.Equal("[{\"name\":\"Dan\"}]", Load(sheet, "Q&A+#1%"));
    }

    [Fact]
    public void FailedRequestFallsBackToCacheThenResource()
    {
        GoogleSpreadsheet cached = Sheet("Cached", server.url);
        Load(cached);
        cached.webServiceUrl = server.closedUrl;
        // closedUrl fails to connect and the wrong password gets an error answer; both times the
        // rows cached by the first Load are expected.
        Assert.Equal(Leaf1, Load(cached));
        cached.webServiceUrl = server.url;
        cached.password = "wrong";
        Assert.Equal(Leaf1, Load(cached));

        GoogleSpreadsheet bundled = Sheet("Bundled", server.closedUrl);
        Bundle(cached, bundled);
        Assert.Equal(Leaf1, Load(bundled));
        // No cache and no resource for this name, so only the error callback is left.
        Assert.Equal("error", Load(Sheet("Neither", server.closedUrl)));
    }

    [Fact]
    public void WithCacheOffOnlyTheRequestCounts()
    {
        GoogleSpreadsheet sheet = Sheet("NoCache", server.url);
        Load(sheet);
        sheet.cache = false;
        sheet.password = "wrong";
        // With cache off, the earlier cache file is not used, so the bad password gives the error
        // callback.
        Assert.Equal("error", Load(sheet));

        sheet.DeleteData();
        sheet.password = "s&cret+#%";
        Assert.Equal(Leaf1, Load(sheet));
        Assert.False(File.Exists(CachePath(sheet)));
    }

    [Fact]
    public void DeleteDataKeepsTheBundledRows()
    {
        GoogleSpreadsheet sheet = Sheet("Deleted", server.url);
        Load(sheet);
        Bundle(sheet, sheet);
        sheet.DeleteData();
        Assert.False(File.Exists(CachePath(sheet)));
        // DeleteData is expected to remove the cache file only; the copy under Resources stays
        // readable.
        Assert.Null(sheet.GetTempData());
        Assert.Equal(Leaf1, sheet.GetResourcesData().ToJsonString());
    }

    [Fact]
    public void SampleSceneLogsGss1Rows()
    {
        GoogleSpreadsheetTest test = new GameObject("Scene" + run).AddComponent<GoogleSpreadsheetTest>();
        test.gss1 = Sheet("Scene", server.url);
        StringWriter output = new StringWriter();
        TextWriter standardOutput = Console.Out;
        // Debug.Log writes to Console.Out, so the scene's log lands here; finally restores the
        // console even if Run throws.
        Console.SetOut(output);
        try
        {
            FrameLoop.Run();
        }
        finally
        {
            Console.SetOut(standardOutput);
        }
        Assert.Contains("gss1:\n[", output.ToString());
        // The space after the colon comes from indented output, so the rows are expected
        // pretty-printed.
        Assert.Contains("\"name\": \"Bob\"", output.ToString());
    }
}
