using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Zalnovel.Tools.Upc.Common
{
  /// <summary>
  /// Loads the assemblies beside the program and creates one instance of each public class that
  /// implements T.
  /// </summary>
  public class PluginLoader<T> where T : class
  {
    public readonly List<T> Plugins = new List<T>();

    public PluginLoader()
    {
      foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
      {
        Type[] types;
        try
        {
          types = Assembly.Load(AssemblyName.GetAssemblyName(file)).GetTypes();
        }
        catch (Exception)
        {
          // Not a .NET assembly, or one whose types cannot be loaded here.
          continue;
        }
        foreach (var type in types.Where(t => t.IsPublic && t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t)))
          Plugins.Add((T)Activator.CreateInstance(type));
      }
    }
  }
}
