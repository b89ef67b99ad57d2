namespace Zalnovel.Console
{
    /// <summary>
    /// Dialog results.
    /// Does not include NextButtons which are processed via SPState.Next.
    /// </summary>
    public enum ConsoleDialogResult
    {
        /// <summary>
        /// ShowDialog maps Ok to true, Cancel to false and Exit to null.
        /// </summary>
        Ok,
        Cancel,
        Exit
    }
}
