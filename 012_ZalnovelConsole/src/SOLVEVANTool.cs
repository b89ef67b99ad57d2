/*
 * ConsoleTool.Run takes the context's active step and hands it, with the parameters, to the
 * virtual overload, turning any exception into an Error result; ExecuteResult carries a status and
 * an optional message.
 */
using System;

namespace Zalnovel.Console
{
    public class ExecuteResult
    {
        public ExecuteResult() { }
        public ExecuteResult(ExecuteStatus s)
        {
            Status = s;
        }

        public ExecuteResult(ExecuteStatus s, string message)
        {
            Status = s;
            NotifyMessage = message;
        }

        public ExecuteStatus Status { get; set; }

        public string NotifyMessage { get; set; }

        /// <summary>
        /// Built once, so Ok returns this same object each time.
        /// </summary>
        private static readonly ExecuteResult FOk = new ExecuteResult(ExecuteStatus.Ok);

        public static ExecuteResult Ok
        {
            get { return FOk; }
        }
    }

    public class ConsoleTool: SOLVEVANTool
    {
        public ExecuteResult Run(string[] parameters, IConsoleContext context)
        {
            var plan = context.ActiveStep;

            try
            {
                return Run(plan, parameters, context);
            }
            catch(Exception ex)
            {
                // Logs the message with an "Error: " prefix and returns it inside an Error result
                // instead of rethrowing.
                context.Console.LogError("Error: " + ex.Message);
                return new ExecuteResult(ExecuteStatus.Error, ex.Message);
            }
        }

        /// <summary>
        /// The default does no work and returns the shared Ok result.
        /// </summary>
        public virtual ExecuteResult Run(SOLVEVANPlanStep current, string[] parameters, IConsoleContext context)
        {
            return ExecuteResult.Ok;
        }
    }
}
