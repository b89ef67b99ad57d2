namespace Zalnovel.Console
{
    /// <summary>
    /// Generic result for console and explorer operations.
    /// </summary>
    public enum ExecuteStatus
    {
        /// <summary>
        /// Ok is the first member, so it is the default value of an unset status.
        /// </summary>
        Ok,
        Error,
        Fatal,
        Cancelled
    }
}
