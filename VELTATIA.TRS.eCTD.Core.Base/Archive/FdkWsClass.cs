/*
 * Sends an asynchronous post-publish request for one stored object to a SOAP service, without a
 * generated client. DirectVelvovoPostPublish writes the envelope by hand, with the object id,
 * new-document flag and docbase credentials, then passes it to SendRequest. SendRequest opens a
 * raw TCP connection to the URL's host and port, writes an HTTP/1.1 POST header and the UTF-8 body
 * itself, and reads the reply until the server closes. The reply is never parsed: both methods
 * return without a result, and connection or write failures reach the caller as exceptions.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Security;
using System.Text;
using DEV = VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService;

namespace VELTATIA.TRS.eCTD.Core.Base.Archive;


public class FdkWsClass
{
    /// <summary>
    /// Upload IVelvovo document to e-Module
    /// </summary>        
    public void DirectVelvovoPostPublish(string sServiceURL, string sObjID, bool bNewDoc, string sUsername, string sPassword, string sDomain, string sDocbase)
    {
        StringBuilder sbXml = new StringBuilder();
        sbXml.Append("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\">");
        sbXml.Append("<soap:Body>");
        sbXml.Append("<FdxVelvovoPostPublish xmlns=\"http://www.fcg.com/fdk/wsappintegration\">");
        sbXml.Append("<docInfo>");
        // SecurityElement.Escape turns &, <, >, quotes and apostrophes into entities so the values
        // cannot break the XML; bool.ToString writes the flag as "True" or "False".
        sbXml.Append(string.Format("<objectId>{0}</objectId>", SecurityElement.Escape(sObjID)));
        sbXml.Append(string.Format("<newDocument>{0}</newDocument>", bNewDoc.ToString()));
        sbXml.Append("</docInfo>");
        sbXml.Append("<runAsynchronously>true</runAsynchronously>");
        sbXml.Append("<credentials>");
        sbXml.Append(string.Format("<ns1:docbase xmlns:ns1=\"http://www.fcg.com/fdk/common\">{0}</ns1:docbase>", SecurityElement.Escape(sDocbase)));
        sbXml.Append(string.Format("<ns2:userName xmlns:ns2=\"http://www.fcg.com/fdk/common\">{0}</ns2:userName>", SecurityElement.Escape(sUsername)));
        // An empty or null domain is sent as an xsi:nil element rather than an empty string.
        if (sDomain == null || sDomain == string.Empty)
        {
            sbXml.Append("<ns3:domain xsi:nil=\"1\" xmlns:ns3=\"http://www.fcg.com/fdk/common\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>");
        }
        else
        {
            sbXml.Append(string.Format("<ns3:domain xmlns:ns3=\"http://www.fcg.com/fdk/common\">{0}</ns3:domain>", SecurityElement.Escape(sDomain)));
        }
        // The password follows the domain rule: null or empty becomes an xsi:nil element.
        if (sPassword == null || sPassword == string.Empty)
        {
            sbXml.Append("<ns4:password xsi:nil=\"1\" xmlns:ns4=\"http://www.fcg.com/fdk/common\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>");
        }
        else
        {
            sbXml.Append(string.Format("<ns4:password xmlns:ns4=\"http://www.fcg.com/fdk/common\">{0}</ns4:password>", SecurityElement.Escape(sPassword)));
        }
        // Locale, token and params are always sent as nil.
        sbXml.Append("<ns5:locale xsi:nil=\"1\" xmlns:ns5=\"http://www.fcg.com/fdk/common\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>");
        sbXml.Append("<ns6:token xsi:nil=\"1\" xmlns:ns6=\"http://www.fcg.com/fdk/common\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>");
        sbXml.Append("</credentials>");
        sbXml.Append("<params xsi:nil=\"true\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"/>");
        sbXml.Append("</FdxVelvovoPostPublish></soap:Body></soap:Envelope>");

        // Any response is discarded; only exceptions reach the caller.
        SendRequest(sServiceURL, sbXml.ToString());
    }

    /// <summary>
    /// Call onto the e-Module
    /// </summary>        
    private static string SendRequest(string sServiceURL, string sSOAPStr)
    {
        // A relative or malformed URL throws here. Without an explicit port, Uri uses the scheme's
        // default, such as 80 for http.
        Uri resURI = new Uri(sServiceURL);

        TcpClient tcp = new TcpClient();
        // Connect sits outside the try, so a failed connection throws before the finally block
        // exists.
        tcp.Connect(resURI.Host, resURI.Port);

        try
        {
            Stream stream = Stream.Null;

            try
            {
                stream = tcp.GetStream();
            }
            catch (InvalidOperationException)
            {
                // The finally block still closes the client after this early return.
                return string.Empty;
            }

            byte[] soapBytes = Encoding.UTF8.GetBytes(sSOAPStr);
            int len = soapBytes.Length;
            StringBuilder sbHttpHead = new StringBuilder();
            sbHttpHead.Append("POST {0} HTTP/1.1\r\nHost: {1}\r\n");
            sbHttpHead.Append("Content-Type: text/xml; charset=utf-8\r\n");
            // Connection: close makes the server end the stream after replying, which lets the
            // read loop below finish.
            sbHttpHead.Append("Connection: close\r\n");
            sbHttpHead.Append("Content-Length: {2}\r\n");
            sbHttpHead.Append("SOAPACTION: \"\"\r\n\r\n");

            // Content-Length must be the byte count of the UTF-8 body, not its character count.
            string sHttpHead = string.Format(sbHttpHead.ToString(), resURI.LocalPath, resURI.Host, len);
            byte[] headBytes = Encoding.UTF8.GetBytes(sHttpHead);
            stream.Write(headBytes, 0, headBytes.Length);
            stream.Write(soapBytes, 0, soapBytes.Length);
            int bytes = 0;
            int i = 0;
            byte[] Buffer = new byte[8192];
            do {
                // Reads into a fixed 8 KB buffer; once it fills, the remaining count is zero and
                // Read returns 0, which ends the loop.
                bytes = stream.Read(Buffer, i, 8192 - i);
                if (bytes > 0)
                {
                    i = i + bytes;
                }
            } while ((bytes != 0 && bytes != -1));
        }
        catch (Exception ex)
        {
            throw ex;
        }
        finally
        {
            // Runs on every path, including the early return and a rethrown exception.
            tcp.Close();
        }

        // The bytes read are never decoded, so the result is always an empty string.
        return String.Empty;
    }
}
