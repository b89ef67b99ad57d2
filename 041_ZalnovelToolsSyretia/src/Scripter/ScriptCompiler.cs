/*
 * A script's text becomes the body of an override of Run in a class named Script derived from
 * IScript. It is compiled in memory against System, System.Core and the assembly holding IScript,
 * and a new instance is returned with its delegates left for the caller to bind.
 */
using System;
using System.CodeDom.Compiler;
using System.Linq;
using Microsoft.CSharp;
using Zalnovel.Tools.Syretia.ScriptRunner;

namespace Zalnovel.Tools.Syretia.Scripter
{
    /// <summary>
    /// Compiles a script text as the body of IScript.Run with the C# compiler behind System.CodeDom.
    /// </summary>
    public static class ScriptCompiler
    {
        private const string Head = "using System;\nusing System.Collections.Generic;\nusing System.Linq;\nusing System.Text;\n" +
            "public class Script : Zalnovel.Tools.Syretia.ScriptRunner.IScript\n{\npublic override void Run()\n{\n#line 1\n";

        public static IScript Compile(string text)
        {
            var options = new CompilerParameters { GenerateInMemory = true, GenerateExecutable = false };
            options.ReferencedAssemblies.AddRange(new[] { "System.dll", "System.Core.dll", typeof(IScript).Assembly.Location });
            CompilerResults results;
            using (var provider = new CSharpCodeProvider())
                results = provider.CompileAssemblyFromSource(options, Head + text + "\n}\n}\n");
            // Warnings are dropped; only errors, each written as (line,column): text, fail the
            // compile.
            var errors = results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).ToList();
            if (errors.Count > 0)
                throw new ScriptCompileException(string.Join(Environment.NewLine, errors.Select(e => $"({e.Line},{e.Column}): {e.ErrorText}")));
            return (IScript)Activator.CreateInstance(results.CompiledAssembly.GetType("Script"));
        }
    }
}
