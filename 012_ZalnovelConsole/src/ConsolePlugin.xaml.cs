/*
 * A WPF console control that appends coloured text, icons, separator bars, timing lines and
 * progress bars to one FlowDocument shown in the rich text box lLog. Each output method checks
 * Dispatcher.CheckAccess and, when called from another thread, re-invokes itself synchronously
 * through Dispatcher.Invoke, so the work always runs in the UI-thread branch. Text goes into the
 * current paragraph FParagraph. Clear and AddLine insert a table block and then start a fresh
 * paragraph for later output. FStart holds the document offset where user input begins; the key
 * handler uses it to block edits to earlier output and to cut out the typed command on Enter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.IO;

namespace Zalnovel.Console
{
  public partial class ConsolePlugin : UserControl, SOLVEVANConsoleLog, Zalnovel.StateMachine.IStatePresenter<IConsoleContext, DialogEventArgs>
  {
    #region Предопределенные изображения

    /// <summary>
    /// These three icons are loaded once per type and shared by every wait, success and timer line,
    /// while the error and warning icons are loaded anew on each call.
    /// </summary>
    static readonly BitmapImage FWait = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/wait.png"));
    static readonly BitmapImage FSuccess = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/ok.png"));
    static readonly BitmapImage FTimer = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/timer.png"));

    #endregion

    private readonly FlowDocument FDoc; // Документ
    private Paragraph FParagraph; // Активный параграф
    /// <summary>
    /// Cached delegates handed to Dispatcher.Invoke by the matching methods on off-thread calls;
    /// the other methods build a new delegate on each such call.
    /// </summary>
    private readonly Action<string> FLogMessage;
    private readonly Action<string> FLogDebug;
    private readonly Action FNewLine;
    private readonly Action<string> FSystemMessage;
    private readonly Action<string> FSuccessMessage;

    /// <summary>
    /// PushTimer pushes a start time, WriteTime reads the top without removing it, and RemoveTimer
    /// writes and then pops, so nested scopes each measure from their own start; WriteTime or
    /// RemoveTimer on an empty stack throws InvalidOperationException from Peek or Pop.
    /// </summary>
    private readonly Stack<DateTime> FTimers; //хранит время запуска Count - 1  уровня команд

    /// <summary>
    /// Symbol offset from the document start to the first position the user may edit;
    /// LogSystemMessage, NewLine and LogStatus reset it relative to the current document end.
    /// </summary>
    private int FStart;

    /// <summary>
    /// The document and its first empty paragraph are attached before any output, so the log
    /// methods have a target even if Clear is never called. ReadOnly is set last because its setter
    /// writes to lLog, which exists only after InitializeComponent.
    /// </summary>
    public ConsolePlugin()
    {
      FDoc = new FlowDocument();
      FTimers = new Stack<DateTime>();
      FLogMessage = LogMessage;
      FLogDebug = LogDebug;
      FNewLine = NewLine;
      FSuccessMessage = LogSuccess;
      FSystemMessage = LogSystemMessage;
      this.InitializeComponent();
      lLog.Document = FDoc;
      FParagraph = new Paragraph();
      FDoc.Blocks.Add(FParagraph);
      ReadOnly = true;
    }

    /// <summary>
    /// Очистка консоли
    /// </summary>
    public void Clear()
    {
      // Clear removes every block, including FParagraph, so a new paragraph must be added after
      // the header. Without that, later appends would go to a paragraph that is no longer in the
      // document and would not show.
      if (Dispatcher.CheckAccess())
      {
        FDoc.Blocks.Clear();

        #region update version

        // The header is a two-column table: a first column 100 units wide holds the 93-unit logo,
        // and the second column holds two blue lines with the build identifier.
        Table vTable = new Table();
        TableColumn vColumn = new TableColumn();
        vColumn.Width = new GridLength(100);
        vTable.Columns.Add(vColumn);
        vTable.Columns.Add(new TableColumn());
        BitmapImage bitmap1 = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/logo.png"));
        Image vImage = new Image();
        vImage.Source = bitmap1;
        vImage.Width = 93;

        vTable.RowGroups.Add(new TableRowGroup());
        vTable.RowGroups[0].Rows.Add(new TableRow());
        TableRow vRow = vTable.RowGroups[0].Rows[0];
        Paragraph vLogoParagraph = new Paragraph();
        vLogoParagraph.Inlines.Add(vImage);
        vRow.Cells.Add(new TableCell(vLogoParagraph));

        Paragraph vContent = new Paragraph();
        vRow.Cells.Add(new TableCell(vContent));
        Run toRun;
        toRun = new Run("Zalnovel Core " + BuildInfo.BuildId);
        toRun.Foreground = new SolidColorBrush(Color.FromRgb(65, 105, 255));
        toRun.FontSize = 16;
        vContent.Inlines.Add(new Bold(toRun));
        vContent.Inlines.Add(new LineBreak());

        toRun = new Run("Версия: " + BuildInfo.BuildId);
        toRun.Foreground = new SolidColorBrush(Color.FromRgb(65, 105, 255));
        toRun.FontSize = 14;
        vContent.Inlines.Add(toRun);
        vContent.Inlines.Add(new LineBreak());

        #endregion

        FDoc.Blocks.Add(vTable);

        FParagraph = new Paragraph();
        FDoc.Blocks.Add(FParagraph);
      }
      else
        Dispatcher.Invoke(new Action(Clear));
    }

    /// <summary>
    /// Добавление горизонтальной черты
    /// </summary>
    public void AddLine()
    {
      // The separator is a one-cell table whose paragraph has font size 1 and a red background, so
      // the cell renders as a thin coloured strip.
      if (Dispatcher.CheckAccess())
      {
        Table vTable = new Table();
        vTable.Columns.Add(new TableColumn());
        vTable.RowGroups.Add(new TableRowGroup());
        vTable.RowGroups[0].Rows.Add(new TableRow());
        Paragraph vContentParagraph = new Paragraph();
        vTable.RowGroups[0].Rows[0].Cells.Add(new TableCell(vContentParagraph));
        vContentParagraph.FontSize = 1;
        vContentParagraph.Background = new SolidColorBrush(Color.FromRgb(255, 5, 0));

        FDoc.Blocks.Add(vTable);

        // Output after the bar must appear below it, so a new paragraph becomes the current
        // target.
        FParagraph = new Paragraph();
        FDoc.Blocks.Add(FParagraph);

        lLog.ScrollToEnd();
      }
      else
        Dispatcher.Invoke(new Action(AddLine));
    }

    /// <summary>
    /// Сообщение об ошибке
    /// </summary>
    /// <param name="message">Сообщение об ошибке</param>
    public void LogError(string message)
    {
      if (Dispatcher.CheckAccess())
      {
        var xImage = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/error.png"));
        var xImage0 = new Image() { Source = xImage, Width = 14 };
        FParagraph.Inlines.Add(xImage0);
        // This path already runs on the UI thread, so the coloured LogMessage overload takes its
        // direct branch and adds the text after the icon in the same paragraph, followed by a line
        // break.
        LogMessage(" " + message, Colors.Red);
      }
      else
        Dispatcher.Invoke(new Action<string>(LogError), message);
    }

    /// <summary>
    /// Предупреждение
    /// </summary>
    /// <param name="message"></param>
    public void LogWarning(string message)
    {
      if (Dispatcher.CheckAccess())
      {
        var xImage = new BitmapImage(new Uri("pack://application:,,,/Zalnovel.Console;component/warning.png"));
        var xImage0 = new Image() { Source = xImage, Width = 14 };
        FParagraph.Inlines.Add(xImage0);
        LogMessage(" " + message, Color.FromRgb(255, 69, 0));
      }
      else
        Dispatcher.Invoke(new Action<string>(LogWarning), message);
    }

    /// <summary>
    /// Уведомление
    /// </summary>
    /// <param name="message"></param>
    public void LogWait(string message)
    {
      if (Dispatcher.CheckAccess())
      {
        FParagraph.Inlines.Add(new Image() { Source = FWait, Width = 14 });
        // Unlike the error, warning and success lines, no space is inserted between the icon and
        // the text here.
        LogMessage(message, Colors.Black);
      }
      else
        Dispatcher.Invoke(new Action<string>(LogWait), message);
    }

    /// <summary>
    /// Отладочное сообщение
    /// </summary>
    /// <param name="message"></param>
    public void LogDebug(string message)
    {
      if (Dispatcher.CheckAccess())
      {
        LogMessage(message, Color.FromRgb(109, 109, 109));
      }
      else
        Dispatcher.Invoke(FLogDebug, message);
    }

    /// <summary>
    /// Сообщение
    /// </summary>
    /// <param name="message">Сообщение</param>
    public void LogMessage(string message)
    {
      if (Dispatcher.CheckAccess())
      {
        LogMessage(message, Colors.Black);
      }
      else
        Dispatcher.Invoke(FLogMessage, message);
    }

    /// <summary>
    /// Системное сообщение
    /// </summary>
    /// <param name="message">Сообщение</param>
    public void LogSystemMessage(string message)
    {
      if (Dispatcher.CheckAccess())
      {
        Run r = new Run(message);
        r.Foreground = new SolidColorBrush(Color.FromRgb(65, 105, 255));
        r.FontSize = 14;
        FParagraph.Inlines.Add(new Bold(r));
        FParagraph.Inlines.Add(new LineBreak());
        // FStart is set just short of the current document end, so text the user types after this
        // line counts as editable input.
        FStart = lLog.CaretPosition.DocumentStart.GetOffsetToPosition(lLog.CaretPosition.DocumentEnd) - 2;
        lLog.ScrollToEnd();
      }
      else
        Dispatcher.Invoke(FSystemMessage, message);
    }

    /// <summary>
    /// Перевод строки
    /// </summary>
    public void NewLine()
    {
      if (Dispatcher.CheckAccess())
      {
        FParagraph.Inlines.Add(new LineBreak());
        FStart = lLog.CaretPosition.DocumentStart.GetOffsetToPosition(lLog.CaretPosition.DocumentEnd) - 2;
        lLog.ScrollToEnd();
      }
      else
        Dispatcher.Invoke(FNewLine);
    }

    /// <summary>
    /// Сообщение об успешном выполнении команды
    /// </summary>
    /// <param name="message">Сообщение</param>
    public void LogSuccess(string message)
    {
      if (Dispatcher.CheckAccess())
      {
        FParagraph.Inlines.Add(new Image() { Source = FSuccess, Width = 14 });
        LogMessage(" " + message, Color.FromRgb(0, 105, 0));
      }
      else
        Dispatcher.Invoke(FSuccessMessage, message);
    }

    /// <summary>
    /// Инициализация таймера
    /// </summary>
    public void PushTimer()
    {
      FTimers.Push(DateTime.Now);
    }

    /// <summary>
    /// Промежуточное время
    /// </summary>
    /// <param name="message">Сообщение</param>
    public void WriteTime(string message)
    {
      if (Dispatcher.CheckAccess())
      {
        // Elapsed time is measured from the innermost PushTimer. For example, a start pushed 1250
        // ms earlier prints ":1250 миллисекунд." after the message.
        var xTime = DateTime.Now - FTimers.Peek();
        FParagraph.Inlines.Add(new Image() { Source = FTimer, Width = 14 });
        LogMessage(" " + message + ":" + xTime.TotalMilliseconds + " миллисекунд.", Colors.DarkSlateBlue);
      }
      else
        Dispatcher.Invoke(new Action<string>(WriteTime), message);
    }

    /// <summary>
    /// Окончание подсчета времени выполнения
    /// </summary>
    /// <param name="comment">Комментарий</param>
    public void RemoveTimer(string comment)
    {
      // Only WriteTime is marshalled to the UI thread; the Pop here, like the Push in PushTimer,
      // runs on the caller's thread.
      WriteTime(comment);
      FTimers.Pop();
    }

    /// <summary>
    /// Цветной текст
    /// </summary>
    public void LogMessage(string message, Color color)
    {
      // This is the final writer for all coloured messages: a 14-point run in the given colour, a
      // line break, and a scroll to the end.
      if (Dispatcher.CheckAccess())
      {
        Run r = new Run(message);
        r.Foreground = new SolidColorBrush(color);
        r.FontSize = 14;
        FParagraph.Inlines.Add(r);
        FParagraph.Inlines.Add(new LineBreak());
        lLog.ScrollToEnd();
      }
      else
        Dispatcher.Invoke(new Action<string, Color>(LogMessage), message, color);
    }

    /// <summary>
    /// LogStatus writes a bold prompt and a trailing space without a line break, so typed input
    /// continues on the same line; FStart here is set 4 symbols before the end instead of 2.
    /// </summary>
    public void LogStatus(string message)
    {
      if (Dispatcher.CheckAccess())
      {
        FParagraph.Inlines.Add(new Bold(new Run(message)));
        FParagraph.Inlines.Add(new Run(" "));
        FStart = lLog.CaretPosition.DocumentStart.GetOffsetToPosition(lLog.CaretPosition.DocumentEnd) - 4;
        lLog.ScrollToEnd();
      }
      else
        Dispatcher.Invoke(new Action<string>(LogStatus), message);
    }

    private bool FReadOnly;
    public bool ReadOnly
    {
      get { return FReadOnly; }
      set
      {
        // The field is stored before the control is updated, and lLog_PreviewKeyDown reads this
        // field rather than lLog.IsReadOnly.
        FReadOnly = value;
        if (Dispatcher.CheckAccess())
          UpdateReadOnly();
        else
          Dispatcher.Invoke(new Action(UpdateReadOnly));
      }
    }

    private void UpdateReadOnly()
    {
      lLog.IsReadOnly = FReadOnly;
    }

    /// <summary>
    /// The name is "console" followed by the year and then the zero-padded month, day, hour, minute
    /// and second; month 7 becomes "07". Two calls within the same second yield the same name.
    /// </summary>
    public string ProtocolName
    {
      get
      {
        string Result = @"console";

        DateTime xDateTime = DateTime.Now;
        Result += xDateTime.Year.ToString();
        Result += xDateTime.Month.ToString().PadLeft(2, '0');
        Result += xDateTime.Day.ToString().PadLeft(2, '0');
        Result += xDateTime.Hour.ToString().PadLeft(2, '0');
        Result += xDateTime.Minute.ToString().PadLeft(2, '0');
        Result += xDateTime.Second.ToString().PadLeft(2, '0');

        return Result;
      }
    }

    public void SaveProtocol(string path)
    {
      if (Dispatcher.CheckAccess())
      {
        string xDir = path;
        if (!Directory.Exists(xDir))
        {
          Directory.CreateDirectory(xDir);
        }

        // The name is appended directly to path with no separator, so path must end with a
        // directory separator for the file to be placed inside that directory.
        string xFileName = xDir + ProtocolName + @".rtf";

        //save text
        TextRange textRange = new TextRange(FDoc.ContentStart, FDoc.ContentEnd);
        if (textRange.CanSave(System.Windows.DataFormats.Rtf))
          using (FileStream fs = new FileStream(xFileName, FileMode.OpenOrCreate))
          {
            textRange.Save(fs, System.Windows.DataFormats.Rtf);
          }
      }
      else
        Dispatcher.Invoke(new Action<string>(SaveProtocol), path);
    }

    #region Поддержка ввода с обработкой Enter

    /// <summary>
    /// When the control is editable, any key pressed with the caret before FStart is swallowed
    /// unless it is an arrow, Home or End key, so earlier output cannot be changed.
    /// </summary>
    private void lLog_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      if (FReadOnly)
        return;

      // Текущая позиция
      var xPosition = lLog.CaretPosition.DocumentStart.GetOffsetToPosition(lLog.CaretPosition);

      // Если текущая позиция перед последним параграфом - это не даёт редактировать вывод консоли
      if ((FStart > xPosition) && (e.Key != Key.Left) && (e.Key != Key.Right) && (e.Key != Key.End) && (e.Key != Key.Home) &&
                (e.Key != Key.Up) && (e.Key != Key.Down))
        e.Handled = true;

      // On Enter, the text from FStart to the caret is selected and read as the command, echoed
      // after a line break, and followed by a new prompt; the caret is then placed after that
      // prompt.
      if (e.Key == Key.Return)
      {
        lLog.Selection.Select(lLog.Document.ContentStart.GetPositionAtOffset(FStart), lLog.CaretPosition);
        // Выделение введённой команды
        string command = lLog.Selection.Text; // Сохранение введённой команды

        e.Handled = true; // Отменяем символ Enter

        LogMessage("\nOK : " + command, Color.FromArgb(250, 44, 44, 44));

        LogStatus("sPARK>");

        // FStart was just moved by LogStatus, so FStart + 2 lands after the new prompt, where the
        // next command will be typed.
        TextPointer finish = lLog.Document.ContentStart.GetPositionAtOffset(FStart + 2);
        lLog.Selection.Select(finish, finish);

        lLog.ScrollToEnd();
      }
    }

    #endregion

    private ProgressBar FProgressBar;//прогресс бар

    /// <summary>
    /// Each call adds a new bar inline in the current paragraph and replaces the FProgressBar
    /// reference, so SetProgress only moves the most recent bar. SetProgress before any
    /// PushProgress throws NullReferenceException.
    /// </summary>
    public void PushProgress(int max)
    {
      if (Dispatcher.CheckAccess())
      {
        FProgressBar = new ProgressBar();
        FProgressBar.Width = 300;
        FProgressBar.Height = 22;
        FProgressBar.Maximum = max;
        FProgressBar.Value = 0;

        var xInlineUIContainer = new InlineUIContainer(FProgressBar);
        FParagraph.Inlines.Add(xInlineUIContainer);
        FParagraph.Inlines.Add(new LineBreak());
        lLog.ScrollToEnd();
      }
      else
        Dispatcher.Invoke(new Action<int>(PushProgress), max);
    }

    public void SetProgress(int value)
    {
      if (Dispatcher.CheckAccess())
      {
        FProgressBar.Value = value;
      }
      else
        Dispatcher.Invoke(new Action<int>(SetProgress), value);
    }

    #region IStatePresenter<TContext,TEventArgs> Members

    private DialogEventArgs FArgument;

    /// <summary>
    /// ActivateState only stores the argument; DeactivateState returns the incoming arguments
    /// unchanged.
    /// </summary>
    public void ActivateState(IConsoleContext context, DialogEventArgs e)
    {
      FArgument = e;
    }

    public DialogEventArgs DeactivateState(IConsoleContext context, DialogEventArgs e)
    {
      return e;
    }

    public bool HasHandler()
    {
      // This reports whether anything is subscribed to Proceed.
      return Proceed != null;
    }

    public void OnStart(IConsoleContext context, DialogEventArgs e)
    {

    }

    public void OnStop(IConsoleContext context, DialogEventArgs e)
    {

    }

    public event Action<DialogEventArgs> Proceed;

    #endregion

  }
}
