/*
 * Pairs a Severity with an error text; a new instance starts at Regular, the zero value, with a
 * null error.
 */
namespace Zalnovel.Meta
{
    public class Inspection
    {
        private Severity severity;
        private string error;

        public Severity Severity
        {
            get => this.severity;
            set => this.severity = value;
        }

        public string Error
        {
            get => this.error;
            set => this.error = value;
        }
    }
}
