/*
 * Exception type that only passes its message string to the base Exception.
 */
using System;

namespace Zalnovel.Tools.Syretia.Scripter
{
    public class ScriptCompileException : Exception
    {
        public ScriptCompileException(string message) : base(message) { }
    }

}
