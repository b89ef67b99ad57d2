namespace Zalnovel.Ide.Plugins.TaskManagement
{
    /// <summary>
    /// A component and the goal it is taken at, as listed under Dependencies in component.config.
    /// </summary>
    public class Dependency
    {
        public string Name;
        public string Goal;
    }
}
