/*
 * Runs NoticePage.aspx in-process against a fresh copy of the site with one Web.config setting
 * changed, and compares whole XML replies. ApplicationHost creates Site inside the hosted
 * AppDomain, so its calls see that copy's HttpRuntime. One test first launches the notice service
 * under mono on port 18081 and waits until the port accepts connections.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using Xunit;

// Serves NoticePage.aspx as ASP.NET does, from a copy of src/ (the page, Web.config with one setting
// changed, and the built bin/).
public class Site : MarshalByRefObject
{
    /// <summary>
    /// This is four directories above the test binaries' folder, so the tests must run from build
    /// output nested that deep under the repository root.
    /// </summary>
    public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));

    public static Site Start(string key, string value)
    {
        string src = Path.Combine(Root, "src");
        // A new Guid-named folder on each Start keeps sites and their App_Data logs apart between
        // tests.
        string dir = Path.Combine(Path.GetTempPath(), "NoticePage-" + Guid.NewGuid());
        Directory.CreateDirectory(Path.Combine(dir, "bin"));
        File.Copy(Path.Combine(src, "NoticePage.aspx"), Path.Combine(dir, "NoticePage.aspx"));
        foreach (string file in Directory.GetFiles(Path.Combine(src, "bin")))
        {
            File.Copy(file, Path.Combine(dir, "bin", Path.GetFileName(file)));
        }
        // The hosted AppDomain loads Site from the copied bin folder, so the test assembly has to
        // be there too.
        File.Copy(typeof(Site).Assembly.Location, Path.Combine(dir, "bin", Path.GetFileName(typeof(Site).Assembly.Location)));
        XmlDocument config = new XmlDocument();
        config.Load(Path.Combine(src, "Web.config"));
        ((XmlElement)config.SelectSingleNode("//add[@key='" + key + "']")).SetAttribute("value", value);
        config.Save(Path.Combine(dir, "Web.config"));
        // Returns a proxy across AppDomains, and calls on it execute inside the hosted
        // application.
        return (Site)ApplicationHost.CreateApplicationHost(typeof(Site), "/", dir);
    }

    public string Get(string query)
    {
        StringWriter writer = new StringWriter();
        // The page's response body goes into writer instead of a network stream.
        HttpRuntime.ProcessRequest(new SimpleWorkerRequest("NoticePage.aspx", query, writer));
        return writer.ToString();
    }

    public string ErrorLog()
    {
        // Throws if nothing has been logged yet, because the file is only created by the first
        // entry.
        return File.ReadAllText(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "ErrorLog.txt"));
    }
}

public class NoticePageTests
{
    const string Full = "ManagerId=M1&GroupID=G1&DealerId=D1";

    static string Reply(string height, string url, string width, string error)
    {
        return "<?xml version=\"1.0\"?><Response><Height>" + height + "</Height><URL>" + url + "</URL><Width>" + width + "</Width><ErrorMsg>" + error + "</ErrorMsg></Response>";
    }

    [Fact]
    public void MissingParameterIsRefused()
    {
        Assert.Equal(Reply("", "", "", "Parameters passed cannot be null or empty"), Site.Start("NOTICE_PAGE", "ON").Get("ManagerId=M1&GroupID=G1"));
    }

    [Fact]
    public void SwitchedOffAnswersEmptyFields()
    {
        Assert.Equal(Reply("", "", "", ""), Site.Start("NOTICE_PAGE", "OFF").Get(Full));
    }

    [Fact]
    public void NoticeOfTheGroupIsAnswered()
    {
        // The stand-in runs as ./start.sh runs it, on a port of the tests' own.
        Process service = Process.Start("mono", Path.Combine(Site.Root, "stubs/NoticeService/bin/Debug/net48/NoticeService.exe") + " 18081");
        try
        {
            // Polls every 100 ms until the port accepts; if the process has exited, the test fails
            // instead of looping forever.
            while (!Listening(18081))
            {
                Assert.False(service.HasExited, "the notice service stand-in did not start");
                Thread.Sleep(100);
            }
            Site site = Site.Start("NOTICE_PAGE_URL", "http://127.0.0.1:18081/");
            Assert.Equal(Reply("300", "http://notices.example.com/g1/holiday.html", "400", ""), site.Get(Full));
            Assert.Equal(Reply("200", "http://notices.example.com/offer.html?group=G4&amp;lang=en", "500", ""), site.Get("ManagerId=M1&GroupID=G4&DealerId=D1"));
            // A group expected to have no notice gives an entirely empty page output, not an empty
            // Response.
            Assert.Equal("", site.Get("ManagerId=M1&GroupID=G9&DealerId=D1"));
        }
        finally
        {
            // The process is killed in finally so port 18081 is freed even when an assertion
            // fails.
            service.Kill();
        }
    }

    [Fact]
    public void UnreachableServiceIsAnErrorAndLogged()
    {
        // Port 1 is expected to refuse the connection, which drives the page into its error reply.
        Site site = Site.Start("NOTICE_PAGE_URL", "http://127.0.0.1:1/");
        Assert.Equal(Reply("", "", "", "Error occurred"), site.Get(Full));
        Assert.Contains("NoticePage.aspx.cs ProcessRequest", site.ErrorLog());
    }

    static bool Listening(int port)
    {
        try
        {
            new TcpClient("127.0.0.1", port).Close();
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
