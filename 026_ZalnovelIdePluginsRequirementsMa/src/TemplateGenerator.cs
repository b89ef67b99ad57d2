/*
 * Creates a new requirements.utx index in a folder, containing Group, Name and Prefix header lines
 * and an empty Requirements section, encoded in code page 1251.
 */
using System.IO;
using System.Text;

namespace Zalnovel.Ide.Plugins.RequirementsManagement
{
	class TemplateGenerator
	{
		internal static void CreateRequirementsIndex(string root, string id, string name, string prefix)
		{
			string fileName = root + "\\requirements.utx";
			// FileMode.CreateNew throws an IOException if the file already exists, so an existing
			// index is not overwritten.
			using (TextWriter writer = new StreamWriter(File.Open(fileName, FileMode.CreateNew), Encoding.GetEncoding(1251)))
			{
				writer.WriteLine("Group: " + name);
				writer.WriteLine("Name: " + id);
				writer.WriteLine("Prefix: " + prefix);
				writer.WriteLine("Requirements");
			}
		}
	}
}
