/*
 * Branches a component from one goal to another. The new goal's folder is filled with a copy of
 * the old goal's folder, its component.config is rewritten, and the result is checked in. The
 * class derives from CreateComponentAction, whose Run first creates and checks out the new goal
 * and then calls the Generate override here. Because Generate returns true, Run then does its own
 * check-in after the one Generate already made. The dependency list passed to the constructor
 * decides which dependency goals the copied config is pointed to.
 */
namespace Zalnovel.Ide.Plugins.TaskManagement.Actions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Zalnovel.Ide.Core;
    using Zalnovel.Meta;
    using Zalnovel.Model;
    using Zalnovel.Parsing;
    using Zalnovel.Platform;

    internal class BranchUnitAction : CreateComponentAction
    {
        /// <summary>
        /// Goal being branched from, taken from the dependency passed in. The base class's Goal
        /// holds the new goal.
        /// </summary>
        private readonly string FOldGoal;
        /// <summary>
        /// Dependencies whose goals replace the ones listed in the copied config. UpdateGoal
        /// matches them by name.
        /// </summary>
        private readonly IList<Dependency> FToBranch;

        public BranchUnitAction(IIdeController controller, Dependency toBranch, string goal, IList<Dependency> toBranchList)
            : base(toBranch.Name, goal, controller)
        {
            FOldGoal = toBranch.Goal;
            FToBranch = toBranchList;
        }

        protected override bool Generate(string tool)
        {
            // Создать каталог новой цели
            string workSpace = Workspace;
            // The trailing backslash is dropped so the joined path has no doubled separator. For
            // example, W\ with component A.B and goal G2 gives W\A\B\G2.
            if (workSpace.EndsWith("\\"))
                workSpace = workSpace.Substring(0, workSpace.Length - 1);
            
            var targetPath = (workSpace) + "\\" + ComponentName.Replace(".", "\\") +
                                "\\" + Goal;
            var sourcePath = (workSpace) + "\\" + ComponentName.Replace(".", "\\") +
                                "\\" + FOldGoal;
            // When the old goal's folder is missing, nothing is copied or checked in, but true is
            // still returned.
            if(Directory.Exists(sourcePath))
            {
                Directory.CreateDirectory(targetPath);
                // Скопировать содержимое каталога старой цели
                CopyComponentContent(workSpace, ComponentName, FOldGoal, Goal);

                // The config is rewritten only after the copy, because the copy puts the old
                // goal's component.config into the new folder.
                RewriteComponentConfig(workSpace, ComponentName, Goal);
                
                // Опубликовать
                CheckInComponent(ComponentName, Goal, tool);
            }

            return true;
        }

        private void RewriteComponentConfig(string workspace, string name, string newGoal)
        {
            var fileName = workspace + "\\" + name.Replace(".", "\\") + "\\" +
                           newGoal + "\\component.config";
            // If parsing yields no template, the copied config is left as it was.
            var template = MetaTextParser.ParseFile(fileName, null);
            if(template != null)
            {
                var dependenciesNode = template.QueryNode("Dependencies");
                if(dependenciesNode != null)
                {
                    // Each dependency entry keeps its goal unless its key names a component in the
                    // branch list.
                    foreach(var node in dependenciesNode.Nodes)
                        node.KeyValue = UpdateGoal(node.Key, node.KeyValue);
                }

                var goalNode = template.QueryNode("Goal");
                if (goalNode != null)
                    goalNode.KeyValue = newGoal;

                // A fixed header line starting with ; goes before the serialized tree, and the
                // text is written in the Windows-1251 code page.
                var configData = "; Описатель компонента " + template.Serialize();
                if (File.Exists(fileName)) 
                    File.Delete(fileName);
                File.WriteAllText(fileName, configData, Encoding.GetEncoding(1251));
            }
        }

        private string UpdateGoal(string comp, string goal)
        {
            // Linear search in which the first dependency with a matching name wins. For example,
            // comp A.B with a list entry A.B at G3 returns G3. A name not in the list keeps its
            // current goal.
            foreach(var dependency in FToBranch)
            {
                if(dependency.Name == comp)
                {
                    return dependency.Goal;
                }
            }
            return goal;
        }

        private static void CopyComponentContent(string workspace, string name, string oldGoal, string newGoal)
        {
            var targetPath = workspace + "\\" + name.Replace(".", "\\") +
                                "\\" + newGoal;
            var sourcePath = workspace + "\\" + name.Replace(".", "\\") +
                                "\\" + oldGoal;

			// Subdirectories are copied one by one. Any whose path ends with .svn is skipped, so
			// the old working copy's metadata does not go into the new goal.
			var directories = Directory.GetDirectories(sourcePath);
			for (var i = 0; i < directories.Length; ++i)
			{
				var directory = directories[i];
				if (!directory.EndsWith(".svn"))
                {
					// The relative part keeps its leading separator, for example \modules, and is
					// appended to the target root.
					var path = directory.Substring(sourcePath.Length);
                    try
                    {
                        // An existing target subdirectory is removed before copying so old files
                        // don't mix with the copy. A failure here, such as the folder not
                        // existing, is ignored.
                        Directory.Delete(targetPath + path, true);
                    }
                    catch { }
					FileSystem.DirectoryCopy(directory, targetPath + path, true);
                }
            }

			// Скопировать все содержимое каталога в целевой секцию
			var filename = Directory.GetFiles(sourcePath, "*.*");
			// Top-level files replace any file of the same name already in the target.
			for (var i = 0; i < filename.Length; ++i)
			{
				var name1 = filename[i];
				var path = name1.Substring(sourcePath.Length);
                if (File.Exists(targetPath + path))
                    File.Delete(targetPath + path);
                File.Copy(name1, targetPath + path);
            }
            // After copying, cleanup helpers run on bin and on modules, aimed at watermark.cpp,
            // watermark.utx and the Debug and Release folders.
            FileSystem.CleanExecutable(targetPath + "\\bin");
            FileSystem.CleanFiles(targetPath + "\\modules", "watermark.cpp");
            FileSystem.CleanFiles(targetPath + "\\modules", "watermark.utx");
            FileSystem.CleanFolders(targetPath + "\\modules", "Debug");
            FileSystem.CleanFolders(targetPath + "\\modules", "Release");
        }
    }
}
