/*
 * Declares a tool that runs with string parameters against an IConsoleContext and returns an
 * ExecuteResult.
 */
using System;

namespace Zalnovel.Console
{
    public interface ITool
    {
        ExecuteResult Run(string[] parameters, IConsoleContext context);
    }
}
