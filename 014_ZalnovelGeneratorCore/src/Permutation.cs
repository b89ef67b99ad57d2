namespace Zalnovel.Generator.Core
{
    /// <summary>
    /// One subkey rename made by ObfuscateSubkeyNames.
    /// </summary>
    public class Permutation
    {
        public Permutation(string oldName, string newName)
        {
            OldName = oldName;
            NewName = newName;
        }

        public string OldName { get; private set; }

        public string NewName { get; private set; }
    }
}
