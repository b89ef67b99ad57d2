/*
 * Lists the five states a background action reports through State.
 */
using System.Windows;
using Zalnovel.Diagnostics;

namespace Zalnovel.Ide.Core
{
    public enum BackgroundActionState
    {
        Idle,
        Running,
        Paused,
        Completed,
        Canceled
    }
}
