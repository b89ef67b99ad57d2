/*
 * Declares the contract for a run-options dialog: twelve read-only boolean switches plus
 * ShowDialog, whose result tells the caller whether to go ahead with the chosen switches or stop
 * because the user cancelled.
 */
using System.Windows;
using System.Windows.Controls;

namespace Zalnovel.Ide.Plugins.TestManagement.Dialogs
{
    /// <summary>
    /// With no access modifier the interface is internal, so only this assembly can implement or
    /// consume it.
    /// </summary>
    interface ICodeWarriorOptions
    {
        /// <summary>
        /// Getter-only, like every switch here: callers can only read the values, and setting them
        /// is left to the implementing class.
        /// </summary>
        bool UpdateStepNumbers
        {
            get; 
        }

        bool CallProcedures
        {
            get;
        }

        bool FixProcedureCalls
        {
            get;
        }

        bool CheckGenerations 
        {
            get; 
        }

        bool RemoveWrongParameters
        {
            get; 
        }

        bool RemoveNotUsedParameters
        {
            get; 
        }

        bool FixProcedureName
        {
            get; 
        }

        bool FixScriptName
        {
            get; 
        }

        bool UpdateComments
        {
            get; 
        }

        bool RemoveNotUsedVariables
        {
            get; 
        }

        bool PassRequiredParameters
        {
            get; 
        }

        bool RemoveCalls
        {
            get; 
        }

        /// <summary>
        /// Показать опции для кодовоина
        /// </summary>
        /// <returns>True, если запускать с этими опциями. False, если пользователь отменил</returns>
        bool ShowDialog();
    }
}
