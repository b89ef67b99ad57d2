namespace Zalnovel.Generator.Core
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Xml;

    using Zalnovel.Model;
    using Zalnovel.Parsing;

    /// <summary>
    /// Represents key in registry database.
    /// </summary>
    public sealed class RegistryKey :
        Node<object, IRegistryKey>,
        IRegistryKey
    {
        private static readonly byte[] FEmpty = new byte[] { };
        private static readonly BinaryFormatter FFormatter = new BinaryFormatter { Binder = new PlainValuesBinder() };

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryKey"/> class.
        /// </summary>
        /// <param name="name">The name of the key.</param>
        public RegistryKey(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryKey"/> class.
        /// </summary>
        public RegistryKey()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryKey"/> class.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        public RegistryKey(IRegistryKey parent)
        {
            this.Parent = parent;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryKey"/> class.
        /// </summary>
        /// <param name="parent">The parent node.</param>
        /// <param name="r">The binary reader.</param>
        public RegistryKey(IRegistryKey parent, BinaryReader r)
        {
            this.Parent = parent;
            this.Name = r.ReadString();
            var size = r.ReadInt32();
            if (size > 0)
            {
                var item = r.ReadBytes(size);
                this.Value = DeserializeFromBytes(item);
            }

            var count = r.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var key = new RegistryKey(this, r);
                this.FNodes.Add(key);

                try
                {
                    this.FNodesIndex.Add(key.Name, key);
                }
                catch (Exception)
                {
                    var j = count;
                    while (true)
                    {
                        try
                        {
                            key.Name = j.ToString();
                            this.FNodesIndex.Add(key.Name, key);
                            break;
                        }
                        catch (Exception)
                        {
                            j++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public override string Name { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value of node.
        /// </value>
        public override object Value { get; set; }

        /// <summary>
        /// Creates the name of the key.
        /// </summary>
        /// <param name="x">The registry key id.</param>
        /// <param name="w">The width of key identifier.</param>
        /// <returns>The registry name.</returns>
        internal static string CreateKeyName(int x, int w)
        {
            var text = x.ToString(CultureInfo.InvariantCulture);
            return text.PadLeft(w, '0');
        }

        /// <summary>
        /// Obfuscates the keys names using simple numeration. Returns
        /// the list of changes.
        /// </summary>
        /// <returns>The list of changes.</returns>
        public IEnumerable<Permutation> ObfuscateSubkeyNames()
        {
            var changes = new List<Permutation>();
            this.FNodesIndex.Clear();
            var nodesCount = this.FNodes.Count;
            var width = GetIdentifierWidth(nodesCount);
            for (var i = 0; i < nodesCount; i++)
            {
                var n = this.FNodes[i];
                var newName = CreateKeyName(i, width);
                if (n.Name != newName)
                {
                    var permutation = new Permutation(n.Name, newName);
                    ((RegistryKey)n).Name = newName;
                    changes.Add(permutation);
                }

                this.FNodesIndex.Add(newName, this.FNodes[i]);
            }

            return changes;
        }

        /// <summary>
        /// Obfuscates the keys names using simple numeration. Returns
        /// the list of changes.
        /// </summary>
        /// <param name="comparer">The comparer to sort the keys before obfuscation.</param>
        /// <returns>The list of changes.</returns>
        public IEnumerable<Permutation> ObfuscateSubkeyNames(IComparer<IRegistryKey> comparer)
        {
            var changes = new List<Permutation>();
            this.FNodesIndex.Clear();
            this.FNodes.Sort(comparer);
            var nodesCount = this.FNodes.Count;
            var width = GetIdentifierWidth(nodesCount);
            for (var i = 0; i < nodesCount; i++)
            {
                var n = this.FNodes[i];
                var newName = CreateKeyName(i, width);
                if (n.Name != newName)
                {
                    var permutation = new Permutation(n.Name, newName);
                    ((RegistryKey)n).Name = newName;
                    changes.Add(permutation);
                }

                this.FNodesIndex.Add(newName, this.FNodes[i]);
            }

            return changes;
        }

        /// <summary>
        /// Gets the width of key identifier.
        /// </summary>
        /// <param name="max">The number of identifiers.</param>
        /// <returns>The maximum width of identifier in bytes.</returns>
        private static int GetIdentifierWidth(int max)
        {
            var width = max.ToString(CultureInfo.InvariantCulture).Length;
            if (width < 1)
            {
                width = 2;
            }

            return width;
        }

        /// <summary>
        /// Gets the key by path.
        /// </summary>
        /// <param name="path">The path of the key.</param>
        /// <returns>The key or null.</returns>
        public IRegistryKey GetKey(string path)
        {
            return this.GetKey(path, false);
        }

        /// <summary>
        /// Gets the or create sub key.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The subkey.</returns>
        public IRegistryKey GetOrCreateSubKey(string name)
        {
            IRegistryKey result;
            if (this.FNodesIndex.TryGetValue(name, out result))
            {
                return result;
            }

            var created = new RegistryKey(this);
            created.Name = name;
            this.FNodesIndex.Add(name, created);
            this.FNodes.Add(created);
            return created;
        }

        /// <summary>
        /// Gets the key by path.
        /// </summary>
        /// <param name="path">The path of the key.</param>
        /// <param name="bCreate">if set to <c>true</c> the specified key will be created
        /// if it doesn't exist.</param>
        /// <returns>The key or null.</returns>
        public IRegistryKey GetKey(string path, bool bCreate)
        {
            if (string.IsNullOrEmpty(path))
            {
                return this;
            }

            string name, residue;
            PathString.Split(path, out name, out residue);
            IRegistryKey node;
            if (this.FNodesIndex.TryGetValue(name, out node))
            {
                return string.IsNullOrEmpty(residue) ? node : node.GetKey(residue, bCreate);
            }

            int k;
            if (int.TryParse(name, out k))
            {
                if (k < this.FNodes.Count)
                {
                    return string.IsNullOrEmpty(residue) ? this.FNodes[k] : this.FNodes[k].GetKey(residue, bCreate);
                }

                if (!bCreate)
                {
                    return null;
                }

                RegistryKey tmp = null;
                while (this.FNodes.Count <= k)
                {
                    tmp = new RegistryKey(this);
                    tmp.Name = this.FNodes.Count.ToString();
                    this.FNodes.Add(tmp);
                    this.FNodesIndex[tmp.Name] = tmp;
                }

                return string.IsNullOrEmpty(residue) ? tmp : tmp.GetKey(residue, true);
            }

            if (!bCreate)
            {
                return null;
            }

            var direct = new RegistryKey(this);
            direct.Name = name;
            this.FNodes.Add(direct);
            this.FNodesIndex.Add(name, direct);
            return string.IsNullOrEmpty(residue) ? direct : direct.GetKey(residue, true);
        }

        /// <summary>
        /// Returns the number of subkeys in specified key
        /// </summary>
        /// <param name="path">The path of key.</param>
        /// <returns>Number of subkeys.</returns>
        public int GetKeysCount(string path)
        {
            var result = this.GetKey(path, false);
            return result != null ? result.NodesCount : 0;
        }

        /// <summary>
        /// Sets the value of current key.
        /// </summary>
        /// <typeparam name="T">The type of setting value.</typeparam>
        /// <param name="value">The new value.</param>
        public void SetKey<T>(T value)
        {
            this.Value = value;
        }

        /// <summary>
        /// Sets the value of subkey.
        /// </summary>
        /// <typeparam name="T">The type of setting value.</typeparam>
        /// <param name="path">The path of subkey.</param>
        /// <param name="value">The new value.</param>
        public void SetKey<T>(string path, T value)
        {
            var key = this.GetKey(path, true);
            key.SetKey(value);
        }

        /// <summary>
        /// Sets the value of subkey.
        /// </summary>
        /// <typeparam name="T">The type of setting value.</typeparam>
        /// <param name="name">The subkey name.</param>
        /// <param name="value">The new value.</param>
        public void SetSubKey<T>(string name, T value)
        {
            var key = this.GetOrCreateSubKey(name);
            key.SetKey(value);
        }

        /// <summary>
        /// Deletes the key by path.
        /// </summary>
        /// <param name="path">The path of the key.</param>
        public void DeleteKey(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            string name, residue;
            PathString.Split(path, out name, out residue);
            IRegistryKey node;
            if (this.FNodesIndex.TryGetValue(name, out node))
            {
                if (string.IsNullOrEmpty(residue))
                {
                    this.FNodes.Remove(node);
                    this.FNodesIndex.Remove(name);
                }
                else
                {
                    node.DeleteKey(residue);
                }

                return;
            }

            int k;
            if (!int.TryParse(name, out k))
            {
                return;
            }

            if (k >= this.FNodes.Count)
            {
                return;
            }

            if (string.IsNullOrEmpty(residue))
            {
                var target = this.FNodes[k];
                if (!string.IsNullOrEmpty(target.Name))
                {
                    this.FNodesIndex.Remove(target.Name);
                }

                this.FNodes.RemoveAt(k);
            }
            else
            {
                this.FNodes[k].DeleteKey(residue);
            }
        }

        /// <summary>
        /// Determines whether the specified key exists.
        /// </summary>
        /// <param name="path">The path of key.</param>
        /// <returns><c>true</c> if the specified path to the key; otherwise, <c>false</c>.</returns>
        public bool IsKeyExists(string path)
        {
            return this.GetKey(path, false) != null;
        }

        /// <summary>
        /// Clones this tree node.
        /// </summary>
        /// <returns>
        /// A clone.
        /// </returns>
        public IRegistryKey Clone()
        {
            var clone = new RegistryKey(this.Name);
            clone.Value = this.Value;
            foreach (var i in this.FNodes)
            {
                var cln = i.Clone() as RegistryKey;
                cln.Parent = clone;
                clone.FNodes.Add(cln);
                if (!string.IsNullOrEmpty(cln.Name))
                {
                    clone.FNodesIndex.Add(cln.Name, cln);
                }
            }

            return clone;
        }

        /// <summary>
        /// Clones this tree to the destination subtree, that will be
        /// completely rewritten.
        /// </summary>
        /// <param name="destination">The destination key.</param>
        /// <returns>The clone.</returns>
        public IRegistryKey CloneTo(IRegistryKey destination)
        {
            var clone = destination as RegistryKey;
            clone.ClearNodes();
            clone.Value = this.Value;
            foreach (var i in this.FNodes)
            {
                var cln = i.Clone() as RegistryKey;
                clone.FNodes.Add(cln);
                cln.Parent = destination;
                if (!string.IsNullOrEmpty(cln.Name))
                {
                    clone.FNodesIndex.Add(cln.Name, cln);
                }
            }

            return clone;
        }

        /// <summary>
        /// Updates the subtree by subtree of current key.
        /// </summary>
        /// <param name="destination">The destination key.</param>
        /// <returns>The updated destination key.</returns>
        public IRegistryKey UpdateTo(IRegistryKey destination)
        {
            var clone = destination as RegistryKey;
            foreach (var i in this.FNodes)
            {
                var cln = i.Clone() as RegistryKey;
                IRegistryKey existing;
                if (!string.IsNullOrEmpty(cln.Name) && clone.FNodesIndex.TryGetValue(cln.Name, out existing))
                {
                    clone.FNodes[clone.FNodes.IndexOf(existing)] = cln;
                }
                else
                {
                    clone.FNodes.Add(cln);
                }

                cln.Parent = destination;
                if (!string.IsNullOrEmpty(cln.Name))
                {
                    clone.FNodesIndex[cln.Name] = cln;
                }
            }

            return clone;
        }

        /// <summary>
        /// Clones the key1 subtree to another place key2
        /// </summary>
        /// <param name="key1">The key1.</param>
        /// <param name="key2">The key2.</param>
        public void Clone(string key1, string key2)
        {
            var k1 = this.GetKey(key1);
            var k2 = this.GetKey(key2, true);
            k1.CloneTo(k2);
        }

        private static byte[] SerializeToBytes(object item)
        {
            if (item == null)
            {
                return FEmpty;
            }

            using (var ms = new MemoryStream())
            {
                FFormatter.Serialize(ms, item);
                ms.Seek(0, SeekOrigin.Begin);
                return ms.ToArray();
            }
        }

        private static object DeserializeFromBytes(byte[] bytes)
        {
            using (var ms = new MemoryStream(bytes))
            {
                return FFormatter.Deserialize(ms);
            }
        }

        /// <summary>
        /// Key values are strings, numbers and flags. Any other type named in a file is refused, so
        /// the file can't make the formatter build objects.
        /// </summary>
        private sealed class PlainValuesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var type = typeof(object).Assembly.GetType(typeName);
                if (type == null || !(type.IsPrimitive || type == typeof(string)))
                    throw new SerializationException("Недопустимый тип значения: " + typeName);
                return type;
            }
        }

        /// <summary>
        /// Saves this instance to the binary writer.
        /// </summary>
        /// <param name="w">The binary file.</param>
        public void Save(BinaryWriter w)
        {
            w.Write(this.Name);
            var item = SerializeToBytes(this.Value);
            w.Write(item.Length);
            if (item.Length > 0)
            {
                w.Write(item);
            }

            w.Write(this.FNodes.Count);
            foreach (var i in this.FNodes)
            {
                i.Save(w);
            }
        }

        /// <summary>
        /// Renames the child node.
        /// </summary>
        /// <param name="oldname">The oldname.</param>
        /// <param name="newname">The newname.</param>
        public void RenameChild(string oldname, string newname)
        {
            IRegistryKey transfernode;
            if (this.FNodesIndex.TryGetValue(oldname, out transfernode))
            {
                this.FNodesIndex.Remove(oldname);
                var rtransfernode = transfernode as RegistryKey;
                rtransfernode.Name = newname;
                this.FNodesIndex.Add(newname, rtransfernode);
            }
        }

        /// <summary>
        /// Loads itself from XML configuration file.
        /// </summary>
        /// <param name="r">The root node.</param>
        public void LoadFromXml(XmlNode r)
        {
            this.FNodes.Clear();
            this.FNodesIndex.Clear();
            var valueNode = r.Attributes.GetNamedItem("value");
            if (valueNode != null)
            {
                int value;
                if (int.TryParse(valueNode.InnerText, out value))
                {
                    this.Value = value;
                }
                else
                {
                    switch (valueNode.InnerText)
                    {
                        case "true":
                        case "True":
                            this.Value = true;
                            break;

                        case "false":
                        case "False":
                            this.Value = false;
                            break;

                        default:
                            this.Value = valueNode.InnerText;
                            break;
                    }
                }
            }
            else
            {
                this.Value = string.Empty;
            }

            foreach (XmlNode i in r.ChildNodes)
            {
                var name = i.Attributes.GetNamedItem("name").InnerText;
                var key = this.GetKey(name, true);
                key.LoadFromXml(i);
            }
        }

        /// <summary>
        /// Queries the string value from the registry.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="path">The path to the key.</param>
        /// <returns>The string.</returns>
        public static string QueryString(IRegistryKey key, string path)
        {
            var result = key.GetKey(path, false);
            return result != null ? (result.Value != null ? Convert.ToString(result.Value, CultureInfo.InvariantCulture) : null) : string.Empty;
        }

        /// <summary>
        /// Queries the boolean value from the registry.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="path">The path to the key.</param>
        /// <returns>The boolean value.</returns>
        public static bool QueryBool(IRegistryKey key, string path)
        {
            var result = key.GetKey(path, false);
            return result != null && KeyValue.ToBool(result);
        }

        /// <summary>
        /// Queries the boolean value from the registry.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="path">The path to the key.</param>
        /// <param name="dflt">The default value.</param>
        /// <returns>The boolean value.</returns>
        public static bool QueryBool(IRegistryKey key, string path, bool dflt)
        {
            var result = key.GetKey(path, false);
            return result != null ? KeyValue.ToBool(result) : dflt;
        }
    }
}
