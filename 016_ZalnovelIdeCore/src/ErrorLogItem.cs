using Zalnovel.Meta;

namespace Zalnovel.Ide.Core
{
    /// <summary>
    /// One message of the error log. Line is one-based, as shown to the user; 0 means the message
    /// is about the whole file.
    /// </summary>
    public class ErrorLogItem
    {
        public Severity Severity { get; set; }
        public int Line { get; set; }
        public int Column { get; set; }
        public string File { get; set; }
        public string Description { get; set; }
    }
}
