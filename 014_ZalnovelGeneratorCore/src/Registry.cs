/**********************************************************
 * Пространство имен: Zalnovel
 * Модуль: Registry.cs
 * Описание: Модуль содержит описание реестра 
**********************************************************/
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zalnovel.Model;
using System.Xml;

namespace Zalnovel.Generator.Core
{
    /// <summary>
    /// Класс, реализующий модуль реестра необходимый для хранения данных подсистемы.
    /// </summary>
    /// <remarks>
    /// Класс занается загрузкой и сохранением данных в реестре.
    /// Реестр представлен в виде дерева Node. Хранится в бинарный файл по путям:
    /// [root]\[хранилище].xbdc
    /// Для сохранения данных используются методы Update и Save. Загрузка данных 
    /// осуществляется методом Mount.
    /// </remarks>
    public class Registry 
    {
        /// <summary>
        /// Directory holding one .xbdc file per storage; each file path is this, a backslash and
        /// the name from UpdateName.
        /// </summary>
        private readonly string FDataRoot;
        /// <summary>
        /// Loaded trees keyed by storage name. Save writes one file per key, so the key, not the
        /// tree's Name, decides the file.
        /// </summary>
        private readonly Dictionary<string, IRegistryKey> FRoots =
            new Dictionary<string, IRegistryKey>();

        /// <summary>
        /// Создает реестр в каталоге root. Каталог создается, если его нет.
        /// </summary>
        public Registry(string root)
        {
            FDataRoot = root;

            if (!Directory.Exists(FDataRoot))
                Directory.CreateDirectory(FDataRoot);
        }

        /// <summary>
        /// Loads the tree of storage from its .xbdc file and registers it in FRoots, or starts an
        /// empty tree named storage when no file exists.
        /// </summary>
        public void Mount(string storage)
        {
            // For root "C:\data" and storage "db:main" this gives "C:\data\db_main.xbdc".
            var FDataPath = FDataRoot + "\\" + UpdateName(storage);
            RegistryKey root;

            if (!File.Exists(FDataPath))
            {
                root = new RegistryKey(storage);

                // AddRoot uses Dictionary.Add, so mounting a storage that is already registered
                // but has no file throws ArgumentException.
                AddRoot(storage, root);
            }
            else
            {
                // Reads with code page 1251, the same encoding Update writes with, so strings
                // round-trip between the two.
                using (var reader = new BinaryReader(File.OpenRead(FDataPath), Encoding.GetEncoding(1251)))
                {
                    root = new RegistryKey((IRegistryKey)null, reader);

                    // A second mount of a name already present is kept under that name plus a new
                    // GUID, so Save later writes it to its own file under the longer name.
                    if (FRoots.ContainsKey(storage))
                        AddRoot(storage + System.Guid.NewGuid(), root);
                    else
                        AddRoot(storage, root);
                }
            }
        }

        private static string UpdateName(string storage)
        {
            return storage.Replace(':', '_') + ".xbdc";
        }

        /// <summary>Сохраняет в файл дерево хранилища storage</summary>
        /// <param name="storage">Имя хранилища, дерево которого сохраняется 
        /// в каталоге [root]</param>
        public void Update(string storage)
        {
            var FDataPath = FDataRoot + "\\" + UpdateName(storage);

            if (File.Exists(FDataPath))
            {
                // File.OpenWrite does not truncate, so without this delete a shorter tree would
                // leave stale bytes from the old file at the end.
                File.Delete(FDataPath);
            }

            using (var writer = new BinaryWriter(File.OpenWrite(FDataPath), Encoding.GetEncoding(1251)))
            {
                // Throws KeyNotFoundException when storage was never mounted, attached or added.
                FRoots[storage].Save(writer);
            }
        }

        public void Attach(string storage, RegistryKey root)
        {
            // The tree is renamed to match its storage. An existing entry is replaced rather than
            // rejected, unlike AddRoot.
            root.Name = storage;

            if (FRoots.ContainsKey(storage))
                FRoots[storage] = root;
            else
                FRoots.Add(storage, root);
        }

        /// <summary>Сохраняет в реестр все загруженные деревья</summary>
        public void Save()
        {
            foreach (var storage in FRoots.Keys)
            {
                Update(storage);
            }
        }

        public static RegistryKey LoadFromXml(string filename)
        {
            var document = new XmlDocument();
            document.Load(filename);

            var root = new RegistryKey();

            // The first element node not named "xml" becomes the tree and later elements are
            // ignored; with none, the result is an empty key.
            foreach (XmlNode element in document.ChildNodes)
                if (element.NodeType == XmlNodeType.Element)
                    if (element.Name != "xml")
                    {
                        root.LoadFromXml(element);
                        break;
                    }

            return root;
        }

        public static RegistryKey LoadFromXgproj(string p)
        {
            var document = new XmlDocument();
            document.Load(p);

            var root = new RegistryKey();

            foreach (XmlNode element in document.ChildNodes)
            {
                if (element.NodeType == XmlNodeType.Element)
                    if (element.Name != "xml" && element.Attributes != null)
                    {
                        // GetNamedItem returns null for a missing attribute, so an element or item
                        // lacking template, path, name, value or autorefresh throws
                        // NullReferenceException.
                        var template = element.Attributes.GetNamedItem("template").InnerText;
                        var path = element.Attributes.GetNamedItem("path").InnerText;

                        foreach (XmlNode item in element.ChildNodes)
                        {
                            var name = item.Attributes.GetNamedItem("name").InnerText;
                            var value = item.Attributes.GetNamedItem("value").InnerText;
                            var autorefresh = item.Attributes.GetNamedItem("autorefresh").InnerText == "True";

                            // Items whose names end in .Count, .islast or .Visibility are skipped.
                            // Others are stored under their normalized path, with an AutoRefresh
                            // subkey set to true when autorefresh is exactly "True".
                            if (!name.EndsWith(".Count") && !name.EndsWith(".islast") && !name.EndsWith(".Visibility"))
                            {

                                root.SetKey(NormalizePath(name), value);

                                if (autorefresh)
                                    root.SetKey(NormalizePath(name) + "\\AutoRefresh", true);
                            }
                        }

                        // Set after the items, so these two keys win over any item that normalizes
                        // to the same path.
                        root.SetKey("System\\0\\Template", template);
                        root.SetKey("System\\0\\OutputFolder", path);
                    }

            }
            return root;
        }

        private static string NormalizePath(string path)
        {
            // Turns indexer syntax into path segments: "Items[2].Name" becomes "Items\2\Name", and
            // "A[0]" becomes "A\0".
            return path.Replace('[', '\\').Replace("].", "\\").Replace("]", string.Empty);
        }

        /// <summary>Коллекция деревьев</summary>
        /// <remarks>Корневые узлы деревьев хранятся в коллекции</remarks>
        public IDictionary<string, IRegistryKey> Roots
        {
            get { return FRoots; }
        }

        public IEnumerable<KeyValuePair<string, IRegistryKey>> Select(string template)
        {
            // Lazily yields roots whose key starts with template, using culture-sensitive
            // StartsWith. An empty template yields all, and changing FRoots during enumeration
            // throws InvalidOperationException.
            foreach (var r in FRoots)
            {
                if (r.Key.StartsWith(template))
                {
                    yield return r;
                }
            }
        }

        public int RootsCount
        {
            get { return FRoots.Count; }
        }

        public IRegistryKey QueryRoot(string index)
        {
            IRegistryKey result;
            return FRoots.TryGetValue(index, out result) ? result : null;
        }

        public bool IsRootExists(string index)
        {
            return FRoots.ContainsKey(index);
        }

        public void AddRoot(string index, IRegistryKey item)
        {
            FRoots.Add(index, item);
        }

        public void ClearRoots()
        {
            FRoots.Clear();
        }
    }

}
