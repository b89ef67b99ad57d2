/*
 * A Grid acting as a state presenter whose activate, deactivate, start and stop hooks do nothing,
 * with DeactivateState passing its argument straight back.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Zalnovel.StateMachine;

namespace Zalnovel.Console
{
    public class GridPresenter: Grid, IStatePresenter<IConsoleContext, DialogEventArgs>
    {
        public void ActivateState(IConsoleContext context, DialogEventArgs e)
        {
        }

        public DialogEventArgs DeactivateState(IConsoleContext context, DialogEventArgs e)
        {
            return e;
        }

        public void OnStart(IConsoleContext context, DialogEventArgs e)
        {
        }

        public void OnStop(IConsoleContext context, DialogEventArgs e)
        {
        }

        /// <summary>
        /// True once at least one handler is subscribed to Proceed.
        /// </summary>
        public bool HasHandler()
        {
            return (Proceed != null);
        }

        public event Action<DialogEventArgs> Proceed;
    }
}
