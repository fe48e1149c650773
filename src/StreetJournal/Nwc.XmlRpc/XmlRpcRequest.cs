/*
 * Builds an XML-RPC methodCall from MethodName and Params, posts it over HTTP and hands the reply
 * stream to XmlRpcResponse to parse. Send writes the document straight into the request stream and
 * calls the recursive WriteValue once for each parameter. WriteValue maps each .NET value onto an
 * XML-RPC type through a fixed order of type checks. MethodName must be set and Params filled
 * before Send is called.
 */
using System;
using System.Collections;
using System.Net;
using System.Text;
using System.Xml;

namespace Nwc.XmlRpc
{
    public class XmlRpcRequest
    {
        public string MethodName;
        public ArrayList Params = new ArrayList();

        /// <summary>
        /// Disposing the writer closes the request stream, and only after that is GetResponse
        /// called. The reply is parsed inside the using block because XmlRpcResponse reads the
        /// whole stream in its constructor.
        /// </summary>
        public XmlRpcResponse Send(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "text/xml";
            // UTF8Encoding(false) writes no byte-order mark ahead of the XML declaration.
            using (XmlTextWriter writer = new XmlTextWriter(request.GetRequestStream(), new UTF8Encoding(false)))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("methodCall");
                writer.WriteElementString("methodName", MethodName);
                writer.WriteStartElement("params");
                foreach (object param in Params)
                {
                    writer.WriteStartElement("param");
                    WriteValue(writer, param);
                    writer.WriteEndElement();
                }
                // WriteEndDocument also closes the params and methodCall elements that are still
                // open.
                writer.WriteEndDocument();
            }
            using (WebResponse response = request.GetResponse())
            {
                return new XmlRpcResponse(response.GetResponseStream());
            }
        }

        /// <summary>
        /// Wraps one value in a value element and recurses for struct members. Example: a Hashtable
        /// {username: alice} gives
        /// &lt;value&gt;&lt;struct&gt;&lt;member&gt;&lt;name&gt;username&lt;/name&gt;&lt;value&gt;&lt;string&gt;alice&lt;/string&gt;&lt;/value&gt;&lt;/member&gt;&lt;/struct&gt;&lt;/value&gt;.
        /// Keys must be strings. Any type not matched before the last branch, ArrayList included,
        /// fails the cast to string.
        /// </summary>
        private static void WriteValue(XmlTextWriter writer, object value)
        {
            writer.WriteStartElement("value");
            if (value is Hashtable)
            {
                writer.WriteStartElement("struct");
                foreach (DictionaryEntry member in (Hashtable)value)
                {
                    writer.WriteStartElement("member");
                    writer.WriteElementString("name", (string)member.Key);
                    WriteValue(writer, member.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
            else if (value is byte[])
                writer.WriteElementString("base64", Convert.ToBase64String((byte[])value));
            else if (value is bool)
                writer.WriteElementString("boolean", (bool)value ? "1" : "0");
            else if (value is int)
                writer.WriteElementString("int", value.ToString());
            else
                writer.WriteElementString("string", (string)value);
            writer.WriteEndElement();
        }
    }
}
