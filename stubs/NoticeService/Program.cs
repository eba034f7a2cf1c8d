// Stand-in for the notice service, the outside server that NoticePage.aspx asks which notice a dealer
// should see. It listens on 127.0.0.1 at the port given as its argument, reads the POSTed form
// (UserId, GroupId, ManagerIp) and answers the notice for GroupId from notices.xml beside it, as XML
// holding Height, URL and Width; a group with no notice gets an empty reply.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

class Program
{
    static void Main(string[] args)
    {
        XmlDocument notices = new XmlDocument();
        notices.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "notices.xml"));
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            string form = new StreamReader(context.Request.InputStream).ReadToEnd();
            string groupId = HttpUtility.ParseQueryString(form)["GroupId"];
            string reply = string.Empty;
            foreach (XmlElement notice in notices.DocumentElement.SelectNodes("Notice"))
            {
                if (notice.GetAttribute("GroupId") == groupId)
                {
                    reply = notice.OuterXml;
                }
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.ContentType = "text/xml";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
