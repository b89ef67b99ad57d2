/*
 * Document window for scenario files. A single code-editor page sits under a toolbar whose buttons
 * forward to that editor, the plugin or the controller. Publishing and checklist generation save
 * the text first and then queue the plugin's background action on the file name. The Save button
 * follows the modified state, and selecting an error log item moves the caret to its location.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using Zalnovel.Core;

using Zalnovel.Ide.Core;
using Zalnovel.Ide.Plugins.WorkspaceManagement;

namespace Zalnovel.Ide.Plugins.DocumentationManagement
{
  public class ScenarioEditor : DocumentEditor
  {
    private readonly Button FSaveButton;
    private readonly ScenarioCodeEditor FCodeEditor = new ScenarioCodeEditor();

    public ScenarioEditor(IIdeController controller) : base(controller, true)
    {
      // The editor is created with the field and added as the only page, so every file operation
      // below goes through it.
      AddEditorPage(FCodeEditor);

      FSaveButton = AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/save.png", "Сохранить", SaveDocumentClick);
      // Starts disabled; OnModificationStateChanged enables it once the document has changes.
      FSaveButton.IsEnabled = false;
      AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/saveall.png", "Сохранить все", SaveAllDocumentsClick);
      AddSeparator();
      AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/reload.png", "Перезагрузить документ", ReloadDocumentClick);
      AddSeparator();
      AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/upload.png", "Опубликовать", UploadClick);
      AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/checklist.png", "Генерировать чек-лист", MakeCheckListClick);
      AddSeparator();
      AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfind.png", "Найти", FindClick);
      AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/editfindreplace.png", "Найти и заменить", FindAndReplaceClick);
      AddSeparator();
      AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/print.png", "Печать", PrintClick);
      AddSeparator();
      AddButton("pack://application:,,,/Zalnovel.Ide.Core;component/locate.png", "Найти в дереве", LocateInTreeClick);
    }

    protected override void LoadFile(String name, System.Text.Encoding encoding)
    {
      FCodeEditor.LoadFile(name, encoding);
    }

    protected void SaveDocumentClick(Object sender, RoutedEventArgs e)
    {
      FCodeEditor.SaveToFile();
    }

    protected void FindClick(Object sender, RoutedEventArgs e)
    {
      FCodeEditor.Find();
    }

    protected void FindAndReplaceClick(Object sender, RoutedEventArgs e)
    {
      FCodeEditor.FindAndReplace();
    }

    protected void ReloadDocumentClick(Object sender, RoutedEventArgs e)
    {
      Reload();
    }

    protected void PrintClick(Object sender, RoutedEventArgs e)
    {
      FCodeEditor.PrintDocument();
    }

    /// <summary>
    /// The text is saved first because the background action reads the scenario from disk by its
    /// file name.
    /// </summary>
    protected void UploadClick(Object sender, RoutedEventArgs e)
    {
      FCodeEditor.SaveToFile();
      PlugIn.Instance.UploadScenario(FileName);
    }

    /// <summary>
    /// Saves first for the same reason: the checklist is generated from the file on disk.
    /// </summary>
    protected void MakeCheckListClick(Object sender, RoutedEventArgs e)
    {
      FCodeEditor.SaveToFile();
      PlugIn.Instance.MakeCheckList(FileName);
    }

    protected void LocateInTreeClick(Object sender, RoutedEventArgs e)
    {
      Zalnovel.Ide.Plugins.WorkspaceManagement.PlugIn.Instance.BringIntoView(FileName);
    }

    protected void SaveAllDocumentsClick(Object sender, RoutedEventArgs e)
    {
      FController.SaveAll();
    }

    protected override void OnModificationStateChanged()
    {
      FSaveButton.IsEnabled = IsChanged;
    }

    /// <summary>
    /// The item's line is reduced by one for the code editor, while the column is passed on
    /// unchanged.
    /// </summary>
    protected override void OnErrorLogItemSelected(ErrorLogItem item)
    {
      FCodeEditor.Locate(item.Line - 1, item.Column);
    }
  }
}
