/*
 * Reads and writes the application settings and one settings object per protocol plugin as XML
 * through DataContractSerializer. LoadConfigs must run before anything else: it reads upc.conf
 * from the config path, then one file per plugin from the configs folder, and fills the name-keyed
 * dictionary that SetCurrentProtocol, GetProtocolConfig and SaveConfigs work from. In LoadConfigs
 * a missing or unreadable file yields a fresh default object rather than an error. Saving writes
 * back to the same paths and creates the configs folder when needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Zalnovel.Tools.Upc.Common;
using UPC2.Config;

namespace Zalnovel.Ide.Plugins.Upc.Config
{
	public class ConfigManager
	{
		readonly string FPath;
		private ConfigUpc FConfig;
		private ConfigPlugin FCurrentPlugin;
		readonly Dictionary<string, ConfigPlugin> FPluginConfigs = new Dictionary<string, ConfigPlugin>();
		readonly ProtocolLoader FProtocolLoader;
		readonly string FUpcConfigName = "upc.conf";

		public ConfigManager(string configPath, ProtocolLoader pLoader)
		{
			FPath = configPath;
			FProtocolLoader = pLoader;
		}

		private string UpcConfigName => Path.Combine(FPath, FUpcConfigName);
		/// <summary>
		/// With the trailing backslash, a path of C:\x gives C:\x\configs\, and plugin A is stored
		/// in C:\x\configs\A.conf.
		/// </summary>
		private string PluginConfigDir => Path.Combine(FPath, @"configs\");
		string PluginConfigName(string pluginName) => Path.Combine(PluginConfigDir, pluginName + ".conf");

		public ConfigUpc Upc => FConfig;
		public ConfigPlugin Plugin => FCurrentPlugin;
		public void SetCurrentProtocol(string name)
		{
			// An unknown name sets the current plugin to null, because TryGetValue writes the
			// default value on a miss.
			FPluginConfigs.TryGetValue(name, out FCurrentPlugin);
		}

		public ConfigPlugin GetProtocolConfig(string name)
		{
			if (!FPluginConfigs.ContainsKey(name)) return null;
			return FPluginConfigs[name];
		}

		public void LoadConfigs()
		{
			FConfig = Load<ConfigUpc>(UpcConfigName, null);
			if (FConfig == null) FConfig = new ConfigUpc();
			foreach (var pl in FProtocolLoader.Plugins)
			{
				var cfgName = PluginConfigName(pl.Name);
				var cfg = Load<ConfigPlugin>(cfgName, pl.GetStoragTypes());
				if (cfg == null) cfg = new ConfigPlugin();
				FPluginConfigs[pl.Name] = cfg;
				// The name is set after loading, so it replaces any name stored in the file.
				cfg.ProtocolName = pl.Name;
			}
		}

		/// <summary>
		/// Загрузить конфигурацию из указанного файла. Конфигурация не связаны с менеджером
		/// </summary>
		/// <param name="path">Путь к конфигурационному файлу</param>
		public ConfigPlugin LoadSpecificConfig(string path)
		{
			// Returns null when the file cannot be read or parsed, and the result is not added to
			// the dictionary.
			var res = Load<ConfigPlugin>(path, FProtocolLoader.KnownTypes);
			return res;

		}

		private T Load<T>(string filePath, IEnumerable<Type> knownTypes) where T : class
		{
			T result;
			result = null;
			// Save uses the same PreserveObjectReferences setting, so shared references and cycles
			// written by Save read back as the same objects.
			var settings = new DataContractSerializerSettings { PreserveObjectReferences = true, KnownTypes = knownTypes };
			try
			{
				using (var fileStream = new FileStream(filePath, FileMode.Open))
				{
					using (var reader = XmlDictionaryReader.CreateTextReader(fileStream, new XmlDictionaryReaderQuotas()))
					{
						var ser = new DataContractSerializer(typeof(T), settings);
						// Passing true checks the root element name, so a file holding another
						// type throws, and the catch turns that into null.
						result = (T)ser.ReadObject(reader, true);
					}
				}
			}
			catch (Exception)
			{
			}
			// Any failure, such as a missing file or malformed XML, returns null.
			return result;
		}

		private static void Save<T>(T obj, string filePath, IEnumerable<Type> knownTypes) where T : class
		{
			var settings = new DataContractSerializerSettings
			{
				PreserveObjectReferences = true,
				KnownTypes = knownTypes
			};
			using (var writer = XmlWriter.Create(filePath, new XmlWriterSettings { Indent = true }))
			{
				var ser = new DataContractSerializer(typeof(T), settings);
				ser.WriteObject(writer, obj);
			}
		}

		public void SaveUpcConfig()
		{
			Save(FConfig, UpcConfigName, null);
		}

		public void SaveConfigs(ProtocolLoader protocolLoader)
		{
			SaveUpcConfig();
			// Plugin files live in a subfolder that may not exist yet, while upc.conf sits
			// directly in the config path.
			if (!Directory.Exists(PluginConfigDir)) Directory.CreateDirectory(PluginConfigDir);
			foreach (var key in FPluginConfigs.Keys)
			{
				var config = FPluginConfigs[key];
				// All plugin files are written with the loader's KnownTypes, while LoadConfigs
				// reads each file with that plugin's own storage types.
				Save(config, PluginConfigName(key), protocolLoader.KnownTypes);
			}
		}

	}

}
