namespace Zalnovel.Console
{
    /// <summary>
    /// Content types passed to MakeDialogPage or MakeContentPlugin are hosted as wizard pages, and
    /// the enclosing page plugin calls back into them.
    /// </summary>
    public interface SOLVEVANDialogPageContent
    {
        /// <summary>
        /// Reference to plugin which instantiates enclosing page and calls OnActivate.
        /// </summary>
        PageDialogPlugin ParentPage { get; set; }

        void OnActivate(DialogEventArgs args);
        void OnCancel();
        /// <summary>
        /// Called with the step's event arguments so the page can put its current inputs into them.
        /// </summary>
        void UpdateDialogEventArgs(DialogEventArgs args);
    }
}
