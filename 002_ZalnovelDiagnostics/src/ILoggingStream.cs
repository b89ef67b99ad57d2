/*
 * Defines a logging contract taking only a severity and message text.
 */
namespace Zalnovel.Diagnostics
{
	using Zalnovel.Meta;

	public interface ILoggingStream
	{
		void RegisterMessage(Severity s, string message);
	}
}
