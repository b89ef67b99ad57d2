/*
 * Carries a dialog's outcome and a bag of named values; Kind holds the result while SetProperty
 * and QueryProperty write and read the bag.
 */
using System;
using System.Collections.Generic;
using Zalnovel.StateMachine;

namespace Zalnovel.Console
{
	public class DialogEventArgs: EventArgs, IOperationContext
    {
        /// <summary>
        /// Built once, so Cancel returns this same instance on each call.
        /// </summary>
        private static readonly DialogEventArgs FCancel = new DialogEventArgs(ConsoleDialogResult.Cancel);
        private static readonly DialogEventArgs FEmpty = new DialogEventArgs();
        private readonly Dictionary<string, object> FProperties = new Dictionary<string, object>();
        
        public DialogEventArgs() { }
        public DialogEventArgs(ConsoleDialogResult k)
        {
            Kind = k;
        }

        /// <summary>
        /// Adds the name or overwrites its value, so a repeated name keeps the last value set.
        /// </summary>
        public void SetProperty(string name, object value)
        {
            if (FProperties.ContainsKey(name))
                FProperties[name] = value;
            else
                FProperties.Add(name, value);
        }

        /// <summary>
        /// Uses the dictionary indexer, so a name never set throws KeyNotFoundException rather than
        /// returning null.
        /// </summary>
        public object QueryProperty(string name)
        {
            return FProperties[name];
        }

        public ConsoleDialogResult Kind { get; set; }

        public static DialogEventArgs Cancel
        {
            get { return FCancel; }
        }

        public static DialogEventArgs Empty
        {
            get { return FEmpty; }
        }

        public bool IsTimeOut { get; set; }

        public bool IsHandled { get; set; }
    }
}
