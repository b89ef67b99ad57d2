namespace Zalnovel.Console
{
    /// <summary>
    /// Possible visible dialog buttons combinations.
    /// </summary>
    public enum ConsoleDialogButtons
    {
        /// <summary>
        /// ExitNext's Next choice has no result value here; it goes through SPState.Next.
        /// </summary>
        None,
        Ok,
        Cancel,
        OkCancel,
        Exit,
        ExitNext
    }
}
