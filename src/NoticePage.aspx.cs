/*
 * Relays a notice lookup: it takes ManagerId, GroupID and DealerId from the request, POSTs them as
 * form fields to a configured URL, reads the XML reply and answers with a small Response document
 * of Height, URL, Width and ErrorMsg. Page_Load calls ProcessRequest, which writes and flushes
 * that XML itself. Missing parameters, switched-off configuration and any exception each give the
 * same document shape with empty values and a fixed or empty ErrorMsg. The finally block closes
 * the reply reader and the reply whenever they were opened.
 */
using System;
using System.Data;
using System.Web;
using FT.GenericBL;

using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Text;
using System.Net;
using System.Xml;

public partial class NoticePage : System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
        // CompleteRequest inside ProcessRequest does not stop this line, so whatever
        // ProcessRequest returns is written after the XML it already sent.
        Response.Write(ProcessRequest());
    }

    private string ProcessRequest()
    {
        string ret = string.Empty;
        string responseString = string.Empty;
        HttpWebResponse objHttpWebResponse = null;
        BinaryReader objBinaryReader = null;

        try
        {
            string strManagerId = Request["ManagerId"];
            string strGroupId = Request["GroupID"];
            string strDealerId = Request["DealerId"];

            // All three values must be non-empty; the Request indexer looks in the query string,
            // form, cookies and server variables, so any of those can supply them.
            if (!string.IsNullOrEmpty(strManagerId) && !string.IsNullOrEmpty(strGroupId) && !string.IsNullOrEmpty(strDealerId))
            {
                // Both switches must equal "ON" exactly, with case-sensitive comparison; otherwise
                // the reply has empty fields and an empty ErrorMsg rather than an error text.
                if (ConfigManager.NOTICE_PAGE_STATUS == "ON" && ConfigManager.NOTICE_PAGE == "ON")
                {
                    string strURL = ConfigManager.NOTICE_PAGE_URL;
                    string strXMLData = string.Empty;

                    // If the URL setting is empty, or later the reply body is empty, this method
                    // writes nothing at all.
                    if (!string.IsNullOrEmpty(strURL))
                    {
                        // A malformed URL setting makes the Uri constructor throw, which falls to
                        // the catch and yields "Error occurred".
                        Uri objURI = new Uri(strURL);
                        HttpWebRequest objHttpWebRequest = (HttpWebRequest)WebRequest.Create(objURI);
                        objHttpWebRequest.Method = "POST";
                        objHttpWebRequest.ContentType = "application/x-www-form-urlencoded";
                        objHttpWebRequest.UserAgent = @"Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
                        // Each value is URL-encoded so that characters such as & or = cannot split
                        // the form body; for example DealerId "a&b" is sent as UserId=a%26b.
                        // DealerId goes out as UserId and ManagerId as ManagerIp.
                        string strPostData = "UserId=" + HttpUtility.UrlEncode(strDealerId) + "&GroupId=" + HttpUtility.UrlEncode(strGroupId) + "&ManagerIp=" + HttpUtility.UrlEncode(strManagerId);
                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(strPostData);
                        // ContentLength must match the UTF-8 byte count, not the character count,
                        // because a non-ASCII character takes more than one byte.
                        objHttpWebRequest.ContentLength = bytes.Length;
                        objHttpWebRequest.AllowAutoRedirect = true;

                        Stream stream = objHttpWebRequest.GetRequestStream();
                        stream.Write(bytes, 0, bytes.Length);
                        stream.Close();
                        // GetResponse throws WebException for a failed connection or an error
                        // status, which lands in the catch.
                        objHttpWebResponse = (HttpWebResponse)objHttpWebRequest.GetResponse();
                        objBinaryReader = new BinaryReader(objHttpWebResponse.GetResponseStream());
                        MemoryStream objMemoryStream = new MemoryStream();
                        
                        while (true)
                        {
                            // ReadBytes may return fewer than 4096 bytes near the end, and returns
                            // an empty array only at end of stream, which ends the loop.
                            byte[] b = objBinaryReader.ReadBytes(4096);
                            if (b.Length == 0)
                            {
                                break;
                            }
                            objMemoryStream.Write(b, 0, b.Length);
                        }
                        // Decoded as UTF-8 once all bytes are read, so no character is split between blocks.
                        strXMLData = System.Text.Encoding.UTF8.GetString(objMemoryStream.ToArray());
                        objBinaryReader.Close();
                        objHttpWebResponse.Close();

                        if (!string.IsNullOrEmpty(strXMLData))
                        {
                            XmlDocument xmlDoc = new XmlDocument();
                            // With no resolver, external DTDs and entities referenced by the reply
                            // are not fetched during parsing.
                            xmlDoc.XmlResolver = null;
                            // A reply that is not well-formed XML makes LoadXml throw, giving the
                            // "Error occurred" reply.
                            xmlDoc.LoadXml(strXMLData);

                            responseString = "<?xml version=\"1.0\"?><Response>";
                            // Takes the first element with each tag name anywhere in the document.
                            // If a tag is missing, indexing yields null and InnerText throws, so
                            // the catch returns "Error occurred". InnerText is XML-escaped.
                            responseString += "<Height>" + System.Security.SecurityElement.Escape(xmlDoc.GetElementsByTagName("Height")[0].InnerText) + "</Height>";
                            responseString += "<URL>" + System.Security.SecurityElement.Escape(xmlDoc.GetElementsByTagName("URL")[0].InnerText) + "</URL>";
                            responseString += "<Width>" + System.Security.SecurityElement.Escape(xmlDoc.GetElementsByTagName("Width")[0].InnerText) + "</Width>";
                            // An empty ErrorMsg together with filled fields marks success to the
                            // caller.
                            responseString += "<ErrorMsg>" + "" + "</ErrorMsg>";
                            responseString += "</Response>";
                            Response.Write(responseString);
                            Response.Flush();
                            Context.ApplicationInstance.CompleteRequest();
                        }
                    }
                }
                else
                {
                    responseString = "<?xml version=\"1.0\"?><Response>";
                    responseString += "<Height>" + "" + "</Height>";
                    responseString += "<URL>" + "" + "</URL>";
                    responseString += "<Width>" + "" + "</Width>";
                    responseString += "<ErrorMsg>" + "" + "</ErrorMsg>";
                    responseString += "</Response>";
                    Response.Write(responseString);
                    Response.Flush();
                    Context.ApplicationInstance.CompleteRequest();
                }
            }
            else
            {
                // Reached when any of the three parameters is missing or empty.
                responseString = "<?xml version=\"1.0\"?><Response>";
                responseString += "<Height>" + "" + "</Height>";
                responseString += "<URL>" + "" + "</URL>";
                responseString += "<Width>" + "" + "</Width>";
                responseString += "<ErrorMsg>" + "Parameters passed cannot be null or empty" + "</ErrorMsg>";
                responseString += "</Response>";
                Response.Write(responseString);
                Response.Flush();
                Context.ApplicationInstance.CompleteRequest();
            }
        }
        catch (Exception ex)
        {
            // The error reply is written before the exception is logged; whether the stack trace
            // is included depends on a GenericConfigManager setting.
            responseString = "<?xml version=\"1.0\"?><Response>";
            responseString += "<Height>" + "" + "</Height>";
            responseString += "<URL>" + "" + "</URL>";
            responseString += "<Width>" + "" + "</Width>";
            responseString += "<ErrorMsg>" + "Error occurred" + "</ErrorMsg>";
            responseString += "</Response>";
            Response.Write(responseString);
            Response.Flush();
            Context.ApplicationInstance.CompleteRequest();
            ErrorLog.WriteLog("NoticePage.aspx.cs", "ProcessRequest", GenericConfigManager.EXCEPTION_STACKTRACE_STATUS, ex);
        }
        finally
        {
            // Released also when reading the reply fails.
            if (objBinaryReader != null) objBinaryReader.Close();
            if (objHttpWebResponse != null) objHttpWebResponse.Close();
        }
       // ret is never assigned, so the method returns an empty string.
       return ret;
    }
}
