namespace Zalnovel.Ide.Plugins.ProductManagement
{
    /// <summary>
    /// One requirement row of the coverage tree; Covered turns its id green.
    /// </summary>
    public class RequirementNode
    {
        public RequirementNode(string name, string id)
        {
            Name = name;
            Id = id;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public bool Covered { get; set; }
    }
}
