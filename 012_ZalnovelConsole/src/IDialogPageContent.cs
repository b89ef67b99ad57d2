/*
 * Declares content hosted by a PageDialogPlugin, with a reference back to that page and hooks for
 * activate, cancel and argument updates.
 */
using System;

namespace Zalnovel.Console
{
    public interface IDialogPageContent
    {
        PageDialogPlugin ParentPage { get; set; }
        void OnActivate(DialogEventArgs args);
        void OnCancel();
        void UpdateDialogEventArgs(DialogEventArgs args);
    }
}
