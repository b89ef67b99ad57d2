using System;
using System.IO;
using Xunit;
using Xunit.Abstractions;
namespace TestManagement.Tests
{
    public class DebugTests
    {
        readonly ITestOutputHelper O;
        public DebugTests(ITestOutputHelper o) { O = o; }
        [Fact]
        public void Dump()
        {
            var m = typeof(ValidatorTests).GetMethod("Validate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var f = typeof(ValidatorTests).GetField("ValidScript", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var log = (RecordingStream)m.Invoke(null, new object[] { "t1.utx", (string)f.GetValue(null), null });
            foreach (var x in log.Messages) File.AppendAllText("/tmp/dump.txt", x.Line + " " + x.Severity + " " + x.Message + " fixes:" + (x.Fixes == null ? 0 : x.Fixes.Length) + "\n");
            var log2 = (RecordingStream)m.Invoke(null, new object[] { "t2.utx", "Head\n  Name :\nScript\n  10 : Send <unit>\n    Kernel.Pongx : 1\n  20 : Call <Missing>\n", null });
            foreach (var x in log2.Messages) File.AppendAllText("/tmp/dump.txt", "2: " + x.Line + " " + x.Severity + " " + x.Message + " fixes:" + (x.Fixes == null ? 0 : x.Fixes.Length) + "\n");
        }
    }
}
