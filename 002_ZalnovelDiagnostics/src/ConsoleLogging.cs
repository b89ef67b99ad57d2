/*
 * Writes diagnostic messages to standard output, one line each: the file name, an optional line
 * number in parentheses, a severity label and the text. A second logging stream accepts the same
 * calls and discards them. Each class exposes one shared static instance, so a FileName set
 * through it applies to every later message from any caller. Markers, regions and quick-fix
 * actions produce no output.
 */
namespace Zalnovel.Diagnostics
{
	using System;

	using Zalnovel.Meta;
	using Zalnovel.Model;

	public class ConsoleLoggingStream : IMetaTextLoggingStream
	{
		public string FileName { get; set; }

		/// <summary>
		/// Created once when the class is initialized; the implicit public constructor still allows
		/// separate instances with their own FileName.
		/// </summary>
		private static readonly ConsoleLoggingStream FReporter = new ConsoleLoggingStream();

		public static ConsoleLoggingStream Instance { get { return FReporter; } }

		public void RegisterMarker(int line, string message)
		{
		}

		/// <summary>
		/// Quick-fix actions are ignored; a Warning "x" with FileName "a.cs" prints "a.cs: warning
		/// x".
		/// </summary>
		public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
		{
			switch (s)
			{
				case Severity.Warning:
					Console.WriteLine(this.FileName + ": warning " + error);
					break;
				case Severity.Error:
					Console.WriteLine(this.FileName + ": error " + error);
					break;
				// Failure and Fatal are printed with the same "error" label as Error, so console
				// output cannot tell them apart.
				case Severity.Failure:
				case Severity.Fatal:
					Console.WriteLine(this.FileName + ": error " + error);
					break;
				case Severity.Hint:
					Console.WriteLine(this.FileName + ": style " + error);
					break;
				// Every other severity is informational and printed with the "info" label.
				default:
					Console.WriteLine(this.FileName + ": info " + error);
					break;
			}
		}

		public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
		{
			switch (s)
			{
				case Severity.Warning:
					Console.WriteLine(this.FileName + " (" + line + "): warning " + error);
					break;
				case Severity.Error:
					Console.WriteLine(this.FileName + " (" + line + "): error " + error);
					break;
				case Severity.Failure:
				case Severity.Fatal:
					Console.WriteLine(this.FileName + " (" + line + "): error " + error);
					break;
				case Severity.Hint:
					Console.WriteLine(this.FileName + " (" + line + "): style " + error);
					break;
				default:
					Console.WriteLine(this.FileName + " (" + line + "): info " + error);
					break;
			}
		}

		/// <summary>
		/// Prints node.Index as the line number and ignores mode; a null node throws
		/// NullReferenceException before anything is written.
		/// </summary>
		public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
		{
			switch (s)
			{
				case Severity.Warning:
					Console.WriteLine(FileName + " (" + (node.Index) + "): warning " + message);
					break;
				case Severity.Error:
					Console.WriteLine(FileName + " (" + (node.Index) + "): error " + message);
					break;
				case Severity.Failure:
				case Severity.Fatal:
					Console.WriteLine(FileName + " (" + (node.Index) + "): error " + message);
					break;
				case Severity.Hint:
					Console.WriteLine(FileName + " (" + (node.Index) + "): style " + message);
					break;
				default:
					Console.WriteLine(FileName + " (" + (node.Index) + "): info " + message);
					break;
			}
		}

		public void RegisterRegion(int line, string message)
		{
		}

		public string Source { get; set; }
	}

	/// <summary>
	/// Accepts every logging call and writes nothing, so it can stand wherever a stream is required
	/// without producing output.
	/// </summary>
	public class Terminator : IMetaTextLoggingStream
	{
		public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
		{
		}

		public void RegisterMessage(Severity s, int line, int start, int stop, string error, params IQuickFixAction[] quickFix)
		{
		}

		public void RegisterMessage(Severity s, string error, params IQuickFixAction[] quickFix)
		{
		}

		public void RegisterMarker(int line, string message)
		{
		}

		public void RegisterRegion(int line, string message)
		{
		}

		public string FileName { get; set; }

		public Terminator()
		{
		}

		/// <summary>
		/// Typed as the interface, so callers of Instance see only the logging stream members.
		/// </summary>
		static readonly IMetaTextLoggingStream FInstance = new Terminator();
		public static IMetaTextLoggingStream Instance { get { return FInstance; } }
	}
}
