/*
 * Kinds of log entry; MessageLog picks a color and prefix per kind.
 */
namespace UPC2.Controls
{
	public enum LogRecordType
	{
		Command, Response, Exception, Error, Notification
	}
}
