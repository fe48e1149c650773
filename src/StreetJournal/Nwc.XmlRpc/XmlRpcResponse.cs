/*
 * Parses an XML-RPC reply in one forward pass with XmlTextReader. It leaves the top-level value in
 * Value and, for a fault reply, the fault's faultString in FaultString. Character data collects in
 * text and becomes a typed value when its type element ends. The value end tag then files that
 * value into the innermost open struct or array, or into Value at top level. The local name holds
 * the pending member name, which is saved with each container when it is pushed and restored when
 * it is popped.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;

namespace Nwc.XmlRpc
{
    public class XmlRpcResponse
    {
        public object Value;
        public bool IsFault;
        public string FaultString;

        public XmlRpcResponse(Stream stream)
        {
            // Each open struct or array, with the member name it will take in its parent.
            Stack open = new Stack();
            string name = null;
            string text = "";
            object value = null;
            XmlTextReader reader = new XmlTextReader(stream);
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Text is reset at every start tag, so it holds only the content since the
                    // last element began.
                    text = "";
                    if (reader.Name == "fault")
                        IsFault = true;
                    else if (reader.Name == "value")
                        value = null;
                    else if (reader.Name == "struct" || reader.Name == "array")
                    {
                        Context context = new Context();
                        context.Name = name;
                        context.Container = reader.Name == "struct" ? (object)new Hashtable() : new ArrayList();
                        open.Push(context);
                    }
                    // Empty elements such as <string/> fall through to the end-tag switch below
                    // and are handled as their own end tag with empty text, so <string/> yields
                    // "".
                    if (!reader.IsEmptyElement)
                        continue;
                }
                else if (reader.NodeType != XmlNodeType.EndElement)
                {
                    // Whitespace and other non-element nodes also collect here. boolean trims this
                    // text, and Int32.Parse accepts whitespace around the digits.
                    text += reader.Value;
                    continue;
                }
                switch (reader.Name)
                {
                    case "name": name = text; break;
                    case "i4":
                    case "int": value = Int32.Parse(text); break;
                    case "string": value = text; break;
                    case "base64": value = Convert.FromBase64String(text); break;
                    // Only "1" gives true; any other text gives false.
                    case "boolean": value = text.Trim() == "1"; break;
                    case "struct":
                    case "array":
                        Context context = (Context)open.Pop();
                        // Restores the member name saved at push time, because members inside the
                        // container overwrote name.
                        name = context.Name;
                        value = context.Container;
                        break;
                    case "value":
                        // A value with no type element, or with one that has no case here such as
                        // double, keeps its raw text as a string.
                        if (value == null)
                            value = text;
                        // Each top-level value overwrites Value, so with several params the last
                        // one remains.
                        if (open.Count == 0)
                            Value = value;
                        else if (((Context)open.Peek()).Container is Hashtable)
                            ((Hashtable)((Context)open.Peek()).Container)[name] = value;
                        else
                            ((ArrayList)((Context)open.Peek()).Container).Add(value);
                        break;
                }
            }
            // The fault's value is cast to a struct, and FaultString is read from its faultString
            // member.
            if (IsFault)
                FaultString = (string)((Hashtable)Value)["faultString"];
        }
    }
}
