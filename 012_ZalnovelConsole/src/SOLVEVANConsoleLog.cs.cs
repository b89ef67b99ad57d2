using System;
using Zalnovel.StateMachine;
using System.Windows.Media;

namespace Zalnovel.Console
{
    /// <summary>
    /// Console log.
    /// </summary>
    public interface SOLVEVANConsoleLog : IStatePresenter<IConsoleContext, DialogEventArgs>
    {
        /// <summary>
        /// Clears the console.
        /// Can be changed.
        /// </summary>
        void Clear();

        /// <summary>
        /// Adds empty line.
        /// Can be changed.
        /// </summary>
        void AddLine();

        /// <summary>
        /// Logs error, line break.
        /// </summary>
        void LogError(string message);

        /// <summary>
        /// Logs warning, line break.
        /// </summary>
        void LogWarning(string message);

        /// <summary>
        /// Logs debug information, line break.
        /// </summary>
        void LogDebug(string message);

        /// <summary>
        /// Logs simple message, line break.
        /// </summary>
        void LogMessage(string message);

        /// <summary>
        /// Logs message wit "Wait..." mark, line break.
        /// </summary>
        void LogWait(string message);

        /// <summary>
        /// Logs message wit "*" mark, no line break.
        /// </summary>        
        void LogSystemMessage(string message);

        /// <summary>
        /// Adds line break.
        /// </summary>
        void NewLine();

        /// <summary>
        /// Logs "Ok" message, line break.
        /// </summary>
        void LogSuccess(string message);

        /// <summary>
        /// Logs message with custom color.
        /// </summary>
        void LogMessage(string message, Color color);

        /// <summary>
        /// Logs status message, peaks last line compatible with status property.
        /// </summary>        
        void LogStatus(string message);

        /// <summary>
        /// Pushed start time of timer for current level in stack.
        /// </summary>
        void PushTimer();

        /// <summary>
        /// Writes run time from last pushed timer start.
        /// </summary>
        void WriteTime(string message);

        /// <summary>
        /// Removes timer from stack and logs elapsed time.
        /// </summary>
        void RemoveTimer(string comment);

        /// <summary>
        /// Saves log contents to file on disk.
        /// </summary>
        void SaveProtocol(string path);

        /// <summary>
        /// Pushes visible progress bar.
        /// </summary>
        void PushProgress(int max);

        /// <summary>
        /// Updates visible progress bar.
        /// </summary>
        void SetProgress(int value);
    }
}
