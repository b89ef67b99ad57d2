using System;

namespace Zalnovel.Ide.Plugins.Upc
{
    /// <summary>
    /// Thrown by Utils.SplitAddres for an address it cannot split into host and port.
    /// </summary>
    public class SplitAddresException : Exception
    {
        public SplitAddresException(string message) : base(message) { }
    }
}
