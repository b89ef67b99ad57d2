/*
 * Describes a long-running job that the IDE can start, pause, resume, stop or cancel. The job
 * reports its progress as Stage out of StagesCount, together with a Details string and a
 * BackgroundActionState. The TaskStarted and TaskFinished events let a host follow the job.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Core
{
    public interface IBackgroundAction
    {
        string Name { get; }
        int StagesCount { get; }
        int Stage { get; }
        string Details { get; }
        string Image { get; }
        BackgroundActionState State { get; }
        ILoggingStream LoggingStream { get; set; }

        void Start();
        void Pause();
        void Resume();
        void Stop();
        void Cancel();

        ICommand StopCommand { get; }

        event Action TaskStarted;
        event Action TaskFinished;
        /// <summary>
        /// The action passes itself, so a host holding many actions can tell which one to drop.
        /// </summary>
        event Action<IBackgroundAction> RequestRemove;

        UIElement CreateActionPage();
        bool AutoShowLog { get; }
    }
}
