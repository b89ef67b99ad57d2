using System;
using System.Windows;
using Zalnovel.StateMachine;

namespace Zalnovel.Console
{
    /// <summary>
    /// Context for console state machine, which includes dialog, logger and Wizard Plan processing.
    /// </summary>
    public interface IConsoleContext : IMachineContext<IConsoleContext, DialogEventArgs>
    {
        /// <summary>
        /// Adds new step to wizard plan.
        /// </summary>
        SOLVEVANPlanStep AddStep(SOLVEVANPlanStep parent, string name);

        /// <summary>
        /// Activates specified step without parameters.
        /// </summary>
        void ActivateStep(SOLVEVANPlanStep step);

        /// <summary>
        /// Activates specified step with parameters.
        /// </summary>
        void ActivateStep(SOLVEVANPlanStep step, DialogEventArgs args);

        /// <summary>
        /// Redraws wizard plan tree view.
        /// </summary>
        void DrawPlan();

        /// <summary>
        /// Asynchronously closes console.
        /// </summary>
        void CloseAsync();

        /// <summary>
        /// Asynchronously hides console.
        /// </summary>
        void HideAsync();

        /// <summary>
        /// Gets or sets the title string in title bar.
        /// </summary>
        String DialogTitle { get; set; }

        /// <summary>
        /// Gets or sets the Action label in title bar.
        /// </summary>
        String TitleAction { get; set; }

        /// <summary>
        /// Gets or sets distance from bottom edge of host dialog to status bar.
        /// </summary>
        int Distance { get; set; }

        /// <summary>
        /// Gets or sets whether status bar should be visible.
        /// </summary>
        bool ShowStatusBar { get; set; }

        /// <summary>
        /// Gets or sets whether the console should cover the whole screen or should be floating.
        /// </summary>
        bool FullScreen { get; set; }

        /// <summary>
        /// Console state machine presenter context plugin, which holds ConsoleLog and StatusBar.
        /// </summary>
        ConsolePlugin Console { get; set; }

        /// <summary>
        /// Selector state machine presenter context plugin, which holds SelectorTree and Prompt.
        /// </summary>
        SelectorPlugin Selector { get; set; }

        /// <summary>
        /// Wait state machine presenter context plugin.
        /// </summary>
        WaitPlugin Wait { get; set; }

        /// <summary>
        /// Progress state machine presenter context plugin.
        /// </summary>
        ProgressPlugin Progress { get; set; }

        /// <summary>
        /// Message state machine presenter context plugin.
        /// </summary>
        MessagePlugin Message { get; set; }

        /// <summary>
        /// Displays message with detailed buttons in console or separate dialog.
        /// </summary>
        void ShowMessage(LogMessageKind kind, string details, ConsoleDialogButtons buttons, bool showConsole);

        /// <summary>
        /// Creates new presenter which combines the top content area with console and with the bottom content area.
        /// Bottom part could be scrolled up to the half of it's height.
        /// </summary>
        IStatePresenter<IConsoleContext, DialogEventArgs> MakeDualRegion(UIElement top, UIElement bottom, int h);

        /// <summary>
        /// Opens window, non modal.
        /// </summary>
        void Show();

        /// <summary>
        /// Hides window, it does not close.
        /// </summary>
        void Hide();

        /// <summary>
        /// Closes window.
        /// </summary>
        void Close();

        /// <summary>
        /// Opens window, modal.
        ///  Returns true on Ok result, false on Cancel and null on Exit.
        /// </summary>
        bool? ShowDialog();

        /// <summary>
        /// Gets console machine this instance runs under.
        /// </summary>
        IStateMachine<IConsoleContext, DialogEventArgs> ConsoleMachine { get; }

        /// <summary>
        /// There is no setter, so a step becomes active only through ActivateStep.
        /// </summary>
        SOLVEVANPlanStep ActiveStep { get; }

        /// <summary>
        /// Only builds the plugin with the given title; it still has to be assigned to Selector
        /// before it is used.
        /// </summary>
        SelectorPlugin CreateSelectorPlugin(string title);

        /// <summary>
        /// Creates new presenter which displays wizard content, declared in inner XAML or user control, and
        /// the wizard step controls.
        /// </summary>
        IStatePresenter<IConsoleContext, DialogEventArgs> MakeDialogPage(Type content);


        /// <summary>
        /// Instantiates wizard content, declared in inner XAML or user control.
        /// </summary>
        UIElement MakeContentPlugin(Type content);
    }
}
