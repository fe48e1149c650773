/*
 * Declares a static hashtable field, a name-and-object struct, and a three-member enum.
 */
using System.Collections;

internal class LookupTables
{
    internal static Hashtable SharedTable;
}

namespace Nwc.XmlRpc
{
    internal struct Context
    {
        public string Name;
        public object Container;
    }

    public enum LogLevel
    {
        Information,
        Warning,
        Error
    }
}
