/*
 * Declares a tree node interface for registry keys and a static class of shared string constants.
 * IRegistryKey combines the node and entity contracts with path-based lookup, creation, setting
 * and deletion of keys, plus cloning, copying onto another key, binary saving, XML loading and
 * child renaming. The constants in S supply key names, type tags and the delimiters from which
 * such paths can be built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zalnovel.Model;
using Zalnovel.Meta;

namespace Zalnovel.Generator.Core
{
    /// <summary>
    /// Each key is a node whose value type is Object and whose children are IRegistryKey instances.
    /// </summary>
    public interface IRegistryKey: INode<Object, IRegistryKey>, IEntity
    {
        IRegistryKey GetKey(String path);
        IRegistryKey GetKey(String path, Boolean bCreate);
        Int32 GetKeysCount(String path);
        IRegistryKey GetOrCreateSubKey(String path);
        void SetKey<T>(T value);
        void SetKey<T>(String path, T value);
        void SetSubKey<T>(String name, T value);
        void DeleteKey(String path);
        Boolean IsKeyExists(String path);
        IRegistryKey Clone();
        IRegistryKey CloneTo(IRegistryKey destination);
        IRegistryKey UpdateTo(IRegistryKey destination);
        void Clone(String key1, String key2);
        void Save(BinaryWriter w);
        void LoadFromXml(XmlNode r);
        void RenameChild(String oldname, String newname);
        IEnumerable<Permutation> ObfuscateSubkeyNames();
        IEnumerable<Permutation> ObfuscateSubkeyNames(IComparer<IRegistryKey> comparer);
    }

    public static class S
    {
        public const String Description = "Description";
        public const String Width = "Width";
        public const String AutoRefresh = "AutoRefresh";

        /// <summary>
        /// The backslash here is the same character as Divider, so this constant is a two-segment
        /// path rather than a single name.
        /// </summary>
        public const String IsReadOnly = "Options\\IsReadOnly";

        public const String Properties = "Properties";
        public const String IsRow      = "IsRow";

        public const String ItemName = "ItemName";
        public const String Collections = "Collections";
        public const String IsTable = "IsTable";

        public const String Pattern = "Pattern";
        public const String Fixed = "Fixed";

        /// <summary>
        /// Lowercase type tags, unlike the capitalised key names above; List alone among them ends
        /// with a colon.
        /// </summary>
        public const String String = "string";
        public const String Mark = "mark";
        public const String Bool = "bool";
        public const String Check = "check";
        public const String Html = "html";
        public const String Folder = "folder";
        public const String List = "list:";

        public const String Items   = "Items";
        public const String Default = "Default";

        /// <summary>
        /// Delimiter characters: square brackets, the backslash path separator and a dot.
        /// </summary>
        public const String LBorder = "[";
        public const String RBorder = "]";
        public const String Divider = "\\";
        public const String Name = "Name";
        public const String Point = ".";

        /// <summary>
        /// Like List, these three tags end with a colon.
        /// </summary>
        public const String Template     = "template:";
        public const String Enumerations = "enumerations:";
        public const String Flags        = "flags:";
    }
}
