namespace Zalnovel.Console
{
    /// <summary>
    /// Wizard page hosting a SOLVEVANDialogPageContent, with the buttons that end the step.
    /// </summary>
    public interface SOLVEVANDialogPage
    {
        void AddButton(string caption, string image, ConsoleDialogResult kind, bool isEnabled);
        void AddButton(string caption, ConsoleDialogResult kind, bool isEnabled);
        void AddButton(ConsoleDialogResult kind, bool isEnabled);
        void Enable(ConsoleDialogResult btns);
        void Disable(ConsoleDialogResult btns);
    }
}
