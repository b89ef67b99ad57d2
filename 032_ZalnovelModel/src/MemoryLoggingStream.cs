/*
 * Buffers everything a logging stream can receive in memory so it can be replayed into another
 * stream later. Each Register call wraps its arguments in a small record type. The record takes
 * whatever FileName is set at that moment and is appended to one of five lists. Upload walks the
 * lists and calls the matching method on the target. It sets the target's FileName before each
 * record, so every message keeps its source file. Clear empties all lists, but Upload does not, so
 * uploading twice repeats every record.
 */
using System;
using System.Collections.Generic;

namespace Zalnovel.Model
{
	using Meta;

	/// <summary>
	/// Snapshot of a message tied to a meta-text line. The selection mode says which part of that
	/// line the message marks.
	/// </summary>
	internal class LoggingStreamMetaTextRecord
	{
		/// <summary>
		/// The severity of the message.
		/// </summary>
		public Severity Severity
		{
			get { return FSeverity; }
			set { FSeverity = value; }
		}
		
		private Severity FSeverity;
		
		public MetaTextSelectionMode Mode
		{
			get { return FMetaMode; }
			set { FMetaMode = value; }
		}

		MetaTextSelectionMode FMetaMode;

		public MetaTextLine Node
		{
			get { return FNode; }
			set { FNode = value; }
		}
		
		private MetaTextLine FNode;
		
		public string Message
		{
			get { return FMessage; }
			set { FMessage = value; }
		}
		
		private string FMessage;

		/// <summary>
		/// Quick fix actions that when executed fix an error.
		/// </summary>
		public IQuickFixAction[] QuickFix
		{
			get { return FQuickFix; }
			set { FQuickFix = value; }
		}
		
		private IQuickFixAction[] FQuickFix;
		
		public string FileName
		{
			get { return FFileName; }
			set { FFileName = value; }
		}
		
		private string FFileName;
		
		/// <summary>
		/// The quick-fix array is stored exactly as passed. When no fixes are given, params
		/// supplies an empty array.
		/// </summary>
		public LoggingStreamMetaTextRecord(string fname, Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
		{
			FFileName = fname;
			FSeverity = s;
			Mode = mode;
			FNode = node;
			FMessage = message;
			FQuickFix = quickFix;
		}
	}
	
	/// <summary>
	/// Marker record represents a marker at a line of a file.
	/// </summary>
	internal class MarkerRecord
	{
		/// <summary>
		/// The Line field is the line where the MarkerRecord is.
		/// </summary>
		public int Line
		{
			get { return FLine; }
			set { FLine = value; }
		}
		
		private int FLine;
		
		public string Message
		{
			get { return FMessage; }
			set { FMessage = value; }
		}
		
		private string FMessage;
		
		public string FileName
		{
			get { return FFileName; }
			set { FFileName = value; }
		}
		
		private string FFileName;
		
		/// <summary>
		/// Used for both markers and regions. The two kinds differ only in which list holds them.
		/// </summary>
		public MarkerRecord(string fname, int l, string m)
		{
			FLine = l;
			FMessage = m;
			FFileName = fname;
		}
	}
	
	/// <summary>
	/// Snapshot of a message located by a line number and a start and stop position rather than by
	/// a meta-text node.
	/// </summary>
	internal class LoggingStreamRecord
	{
		/// <summary>
		/// The severity of the message.
		/// </summary>
		public Severity Severity
		{
			get { return FSeverity; }
			set { FSeverity = value; }
		}
		
		private Severity FSeverity;
		
		public int Line
		{
			get { return FLine; }
			set { FLine = value; }
		}
		
		private int FLine;
		
		public int Start
		{
			get { return FStart; }
			set { FStart = value; }
		}
		
		private int FStart;
		
		public int Stop
		{
			get { return FStop; }
			set { FStop = value; }
		}
		
		private int FStop;
		
		public string Message
		{
			get { return FMessage; }
			set { FMessage = value; }
		}
		
		private string FMessage;

		/// <summary>
		/// Quick fix actions that when executed fix an error.
		/// </summary>
		public IQuickFixAction[] QuickFix
		{
			get { return FQuickFix; }
			set { FQuickFix = value; }
		}
		
		private IQuickFixAction[] FQuickFix;
		
		public string FileName
		{
			get { return FFileName; }
			set { FFileName = value; }
		}
		
		private string FFileName;
		
		public LoggingStreamRecord(string fname, Severity s, int line, int start, int stop, string message, params IQuickFixAction[] quickFix)
		{
			FFileName = fname;
			FSeverity = s;
			FStart = start;
			FStop = stop;
			FLine = line;
			FMessage = message;
			FQuickFix = quickFix;
		}
	}
	
	/// <summary>
	/// Snapshot of a message with no location, holding only severity, text, fixes and file.
	/// </summary>
	internal class LoggingStreamGlobalRecord
	{
		/// <summary>
		/// The severity of the message.
		/// </summary>
		public Severity Severity
		{
			get { return FSeverity; }
			set { FSeverity = value; }
		}
		
		private Severity FSeverity;
		
		public string Message
		{
			get { return FMessage; }
			set { FMessage = value; }
		}
		
		private string FMessage;
		
		/// <summary>
		/// Quick fix actions that when executed fix an error.
		/// </summary>
		public IQuickFixAction[] QuickFix
		{
			get { return FQuickFix; }
			set { FQuickFix = value; }
		}
		
		private IQuickFixAction[] FQuickFix;
		
		public string FileName
		{
			get { return FFileName; }
			set { FFileName = value; }
		}
		
		private string FFileName;
		
		public LoggingStreamGlobalRecord(string fname, Severity s, string message, params IQuickFixAction[] quickFix)
		{
			FFileName = fname;
			FSeverity = s;
			FMessage = message;
			FQuickFix = quickFix;
		}
	}
	
	/// <summary>
	/// Collects messages and markers in memory and uploads them to another stream.
	/// </summary>
	public class MemoryLoggingStream: IMetaTextLoggingStream
	{
		/// <summary>
		/// Each record keeps the FileName that is current when it is registered. Changing FileName
		/// between calls therefore assigns later messages to a different file.
		/// </summary>
		public void RegisterMessage(Severity s, MetaTextSelectionMode mode, MetaTextLine node, string message, params IQuickFixAction[] quickFix)
		{
			FMetaTextRecords.Add(new LoggingStreamMetaTextRecord(FileName, s, mode, node, message, quickFix));
		}
		
		public void RegisterMessage(Severity s, int line, int start, int stop, string message, params IQuickFixAction[] quickFix)
		{
			FRecords.Add(new LoggingStreamRecord(FileName, s, line, start, stop, message, quickFix));
		}

		public void RegisterMessage(Severity s, string message, params IQuickFixAction[] quickFix)
		{
			FGlobalRecords.Add(new LoggingStreamGlobalRecord(FileName, s, message, quickFix));
		}
		
		/// <summary>
		/// Markers and regions share the same record type but use separate lists, so Upload can
		/// send each to RegisterMarker or RegisterRegion.
		/// </summary>
		public void RegisterMarker(int line, string message)
		{
			FMarkers.Add(new MarkerRecord(FileName, line, message));
		}
		
		public void RegisterRegion(int line, string message)
		{
			FRegions.Add(new MarkerRecord(FileName, line, message));
		}
		
		public string FileName
		{
			get { return FFileName; }
			set { FFileName = value; }
		}

		/// <summary>
		/// This value and ValidationRequired are only stored here; neither Upload nor Clear reads
		/// or resets them.
		/// </summary>
		public DateTime LastChangeTime
		{
			get { return FLastChangeTime; }
			set { FLastChangeTime = value; }
		}

		public bool ValidationRequired
		{
			get { return FValidationRequired; }
			set { FValidationRequired = value; }
		}

		/// <summary>
		/// One list per record kind, each keeping its own insertion order.
		/// </summary>
		private readonly List<LoggingStreamMetaTextRecord> FMetaTextRecords = new List<LoggingStreamMetaTextRecord>();
		private readonly List<LoggingStreamRecord> FRecords = new List<LoggingStreamRecord>();
		private readonly List<MarkerRecord> FMarkers = new List<MarkerRecord>();
		private readonly List<MarkerRecord> FRegions = new List<MarkerRecord>();
		private readonly List<LoggingStreamGlobalRecord> FGlobalRecords = new List<LoggingStreamGlobalRecord>();
		
		/// <summary>
		/// Replays by kind, not by overall arrival order: first all node messages, then positioned
		/// messages, markers, regions and finally global messages. A global message registered
		/// first still arrives last. Afterwards the target's FileName is left at the file of the
		/// last replayed record. It is unchanged if every list is empty.
		/// </summary>
		public void Upload(IMetaTextLoggingStream stream)
		{
			foreach (LoggingStreamMetaTextRecord i in FMetaTextRecords)
			{
				stream.FileName = i.FileName;
				stream.RegisterMessage(i.Severity, i.Mode, i.Node, i.Message, i.QuickFix);
			}

			foreach (LoggingStreamRecord i in FRecords)
			{
				stream.FileName = i.FileName;
				stream.RegisterMessage(i.Severity, i.Line, i.Start, i.Stop, i.Message, i.QuickFix);
			}
			
			foreach (MarkerRecord i in FMarkers)
			{
				stream.FileName = i.FileName;
				stream.RegisterMarker(i.Line, i.Message);
			}

			foreach (MarkerRecord i in FRegions)
			{
				stream.FileName = i.FileName;
				stream.RegisterRegion(i.Line, i.Message);
			}

			foreach (LoggingStreamGlobalRecord i in FGlobalRecords)
			{
				stream.FileName = i.FileName;
				stream.RegisterMessage(i.Severity, i.Message, i.QuickFix);
			}
		}

		/// <summary>
		/// Drops all buffered records but keeps FileName, LastChangeTime and ValidationRequired.
		/// </summary>
		public void Clear()
		{
			FMetaTextRecords.Clear();
			FRecords.Clear();
			FMarkers.Clear();
			FRegions.Clear();
			FGlobalRecords.Clear();
		}

		string FFileName;
		DateTime FLastChangeTime;
		bool FValidationRequired;
	}
}
