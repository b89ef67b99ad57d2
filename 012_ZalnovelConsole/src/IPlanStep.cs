/*
 * Declares a plan step as a state over IConsoleContext and DialogEventArgs. It holds a name,
 * status, kind, index and a list of sub-steps, plus WPF TextBlock and Image properties for its
 * display and a click event that passes the step itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using Zalnovel.StateMachine;

namespace Zalnovel.Console
{
    public interface IPlanStep:IState<IConsoleContext, DialogEventArgs>
    {
        string Name { get; set; }
        bool IsVariative { get; set; }
        IList<IPlanStep> SubSteps { get; }
        void AddSubStep(IPlanStep p);
        [Obsolete]
        void ClearSubSteps();
        int SubStepsCount { get; }
        PlanStepStatus Status { get; set; }
        PlanStepKind Kind { get; set; }
        TextBlock NameLabel { get; set; }
        Image StatusImage { get; set; }
        [Obsolete]
        void Activate();
        int Index { get; set; }
        object Tag { get; set; }
        event Action<IPlanStep> OnClick;
    }
}
