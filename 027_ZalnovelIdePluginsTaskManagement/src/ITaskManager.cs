/*
 * Lists the workflow stages of a goal, and the plug-in interface that gives out new goal ids.
 */
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.TaskManagement
{
    public enum GoalStatus
    {
        Completed = 0,
        Acceptance = 1,
        Review = 2,
        Development = 3,
        Planning = 4,
        Design = 5,
        Define = 6,
        Planned = 7,
        Cancelled = 8,
        Paused = 9,
        Initial = 10,
    }

    public interface ITaskManager : IIdePlugIn
    {
        string CreateNewGoalId();
    }
}
