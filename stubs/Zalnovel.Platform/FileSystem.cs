// Stand-in for the maker's Zalnovel.Platform library: the folder copy and clean-up helpers 027 calls.
using System.IO;

namespace Zalnovel.Platform
{
    public static class FileSystem
    {
        public static void DirectoryCopy(string source, string target, bool recursive)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            if (recursive)
                foreach (var dir in Directory.GetDirectories(source))
                    DirectoryCopy(dir, Path.Combine(target, Path.GetFileName(dir)), true);
        }

        /// <summary>
        /// Deletes the build outputs (*.exe, *.dll, *.pdb) in the folder; a missing folder is skipped.
        /// </summary>
        public static void CleanExecutable(string dir)
        {
            if (!Directory.Exists(dir))
                return;
            foreach (var mask in new[] { "*.exe", "*.dll", "*.pdb" })
                foreach (var file in Directory.GetFiles(dir, mask))
                    File.Delete(file);
        }

        /// <summary>
        /// Deletes every file with the given name in the folder and its subfolders.
        /// </summary>
        public static void CleanFiles(string dir, string name)
        {
            if (!Directory.Exists(dir))
                return;
            foreach (var file in Directory.GetFiles(dir, name, SearchOption.AllDirectories))
                File.Delete(file);
        }

        /// <summary>
        /// Deletes every folder with the given name under the folder, with its content.
        /// </summary>
        public static void CleanFolders(string dir, string name)
        {
            if (!Directory.Exists(dir))
                return;
            foreach (var sub in Directory.GetDirectories(dir))
                if (Path.GetFileName(sub) == name)
                    Directory.Delete(sub, true);
                else
                    CleanFolders(sub, name);
        }
    }
}
