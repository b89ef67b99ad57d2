using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Zalnovel.StateMachine;

namespace Zalnovel.Console
{
    /// <summary>
    /// Kind of Wizard Plan step. Differs appearance.
    /// </summary>
    public enum PlanStepKind
    {
        Process,
        Selector,
        Message,
        UserPage
    }

    /// <summary>
    /// Status of Wizard Plan step.
    /// </summary>
    public enum PlanStepStatus
    {
        /// <summary>
        /// Completed is the first member, so it is the default status, not Planned.
        /// </summary>
        Completed,
        Planned,
        Skipped,
        Failed,
        Warning,
        Running,
        Unknown,
        Success = Completed,
        Active = Running,
        Error = Failed,
        Fail = Failed,
        NotApplicable = Warning
    }

    /// <summary>
    /// Each plan step is itself a state of the console machine, so it is activated as a state and
    /// receives DialogEventArgs.
    /// </summary>
    public interface SOLVEVANPlanStep : IState<IConsoleContext, DialogEventArgs>
    {
        /// <summary>
        /// Gets or sets the title of step.
        /// </summary>
        string Name { get; set; }
        /// <summary>
        /// Gets or sets flag that step can be created as needed.
        /// </summary>
        bool IsVariative { get; set; }
        /// <summary>
        /// Gets sub steps collection.
        /// </summary>
        IList<SOLVEVANPlanStep> SubSteps { get; }
        /// <summary>
        /// Inserts sub step to sub steps collection.
        /// </summary>
        void AddSubStep(SOLVEVANPlanStep p);
        /// <summary>
        /// Clears sub steps collection.
        /// </summary>
        [Obsolete]
        void ClearSubSteps();
        /// <summary>
        /// Gets sub steps count.
        /// </summary>
        int SubStepsCount { get; }

        /// <summary>
        /// Status and Kind decide what StatusImage and NameLabel show in the plan tree, and
        /// DrawPlan redraws the tree.
        /// </summary>
        PlanStepStatus Status { get; set; }
        PlanStepKind Kind { get; set; }
        TextBlock NameLabel { get; set; }
        System.Windows.Controls.Image StatusImage { get; set; }

        /// <summary>
        /// Obsolete; IConsoleContext.ActivateStep also accepts arguments for the step.
        /// </summary>
        [Obsolete]
        void Activate();

        int Index { get; set; }

        /// <summary>
        /// Generic storage object.
        /// </summary>
        object Tag { get; set; }

        /// <summary>
        /// Raised when user clicks on step's title.
        /// </summary>
        event Action<SOLVEVANPlanStep> OnClick;
    }
}
