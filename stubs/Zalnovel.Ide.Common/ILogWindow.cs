// Stand-in for the maker's Zalnovel.Ide.Common library: the log window contract that 001 LogViewer implements and 016/028 call.
namespace Zalnovel.Ide.Common
{
    public interface ILogWindow
    {
        int RecordsCount { get; }
        int MaxRecordsCount { get; set; }
        int UpdateBorder { get; set; }
        int SelectedIndex { get; }
        string LogText { get; }
        void AddLine(string text);
        void AppendText(string txt);
        void LogMessage(string message, object style);
        void Clear();
        void GoEnd();
        string GetLine(int i);
        void ShowItem(int i);
        void BeginUpdate();
        void EndUpdate();
        void SetIdeAction(IIdeAction action);
        void GoToNextWordInstance();
        void GoToPrevWordInstance();
        void ShowCaret();
    }
}
