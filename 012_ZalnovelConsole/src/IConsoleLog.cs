/*
 * Declares a console log that also presents states over IConsoleContext and DialogEventArgs. It
 * offers clearing, line breaks, messages by severity or by explicit color, status text, timers,
 * progress, and saving the protocol to a path.
 */
using System;
using System.Windows.Controls;
using Zalnovel.StateMachine;

namespace Zalnovel.Console
{
    public interface IConsoleLog:IStatePresenter<IConsoleContext, DialogEventArgs>
    {
        void Clear();
        void AddLine();
        void LogError(string message);
        void LogWarning(string message);
        void LogDebug(string message);
        void LogMessage(string message);
        void LogWait(string message);
        void LogSystemMessage(string message);
        void NewLine();
        void LogSuccess(string message);
        /// <summary>
        /// Overload of LogMessage that takes a WPF color directly.
        /// </summary>
        void LogMessage(string message, System.Windows.Media.Color color);
        void LogStatus(string message);
        void PushTimer();
        void WriteTime(string message);
        void RemoveTimer(string comment);
        void SaveProtocol(string path);
        void PushProgress(int max);
        void SetProgress(int value);
    }
}
