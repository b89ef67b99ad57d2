namespace Zalnovel.Console
{
    /// <summary>
    /// Dialog message kinds to use in log contents and on icons.
    /// </summary>
    public enum LogMessageKind
    {
        /// <summary>
        /// Error is the first member, so it is the default kind.
        /// </summary>
        Error,
        FatalError,
        Warning,
        Success
    }
}
