/*
 * Scans one folder for .dll files that have a same-named .utc file beside them, lists their names
 * in a message box, and deletes those .dll files if the user answers Yes. VerifyReleaseAction runs
 * as a background action in two stages. ReleaseConflicts.Find supplies the list both for the
 * report and again just before deleting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Zalnovel.Ide.Core;

namespace Zalnovel.Ide.Plugins.ReleaseValidator.Actions {
  public class VerifyReleaseAction : BackgroundActionBase {
    private readonly string FPath;

    public VerifyReleaseAction(string path, IIdeController controller) {
      FPath = path;
      Name = "Валидация: " + path;
      // Two stages match the Stage assignments in Run: stage 1 after the scan, and stage 2 only
      // once the user agrees to delete.
      StagesCount = 2;
    }

    protected override void Run() {
      string issues = string.Empty;

      foreach (var item in ReleaseConflicts.Find(FPath)) {
        // Each conflict adds its name without extension on its own line, so "a.dll" and "b.dll"
        // give "a", newline, "b", newline.
        issues += Path.GetFileNameWithoutExtension(item);
        issues += Environment.NewLine;
      }

      Stage = 1;

      // An empty report means Find returned no files.
      if (!string.IsNullOrEmpty(issues)) {

        if (
          MessageBox.Show(
            "Обнаружены ошибки (конфликты): " + Environment.NewLine + issues + ". Исправить конфликты (удаление файлов *.dll)?", "MicroKernel IDE",
            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
          Stage = 2;

          // The folder is scanned again here rather than reusing the first result.
          foreach (var item in ReleaseConflicts.Find(FPath)) {
            File.Delete(item);
          }
        }
      }
      else {
        MessageBox.Show("Конфликты не обнаружены!");
      }
    }
  }

  /// <summary>
  /// The rule of VerifyReleaseAction, kept apart from its base class, which needs WPF.
  /// </summary>
  public static class ReleaseConflicts {
    /// <summary>
    /// The libraries of the folder that have a same-named ".utc" twin beside them.
    /// </summary>
    public static List<string> Find(string path) {
      var result = new List<string>();

      // Directory.GetFiles without a search option looks only in the top folder, not in
      // subfolders.
      foreach (var item in Directory.GetFiles(path, "*.dll")) {
        var name = Path.GetFileNameWithoutExtension(item);

        if (File.Exists(Path.GetDirectoryName(item) + @"\" + name + ".utc")) {
          result.Add(item);
        }
      }

      return result;
    }
  }
}
