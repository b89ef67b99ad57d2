namespace Zalnovel.Console
{
    /// <summary>
    /// Interface to external tools, which could be executed from console.
    /// </summary>
    public interface SOLVEVANTool
    {
        /// <summary>
        /// Runs tool with parameters.
        /// </summary>
        ExecuteResult Run(string[] parameters, IConsoleContext context);
    }
}
