/*
 * Core protocol contracts. A command can be stamped with a terminal ID, rendered as a template
 * string or bytes, copied, and edited through its parameter list. An editor exposes a WinForms
 * control and reports text changes. Parameters carry length limits. Responses supply log records
 * and a broken flag. Transports send commands and read answers asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalnovel.Tools.Upc.Common.Log;

namespace Zalnovel.Tools.Upc.Common.Protocol
{
  public interface IProtocolCommand
  {
    void SetTerminalId(TerminalId terminalId);

    string ToTemplateString(); 
    byte[] ToBytes();
    IProtocolCommand Copy();

    IReadOnlyList<IProtocolParameter> ParametersEnumerable { get; }

    IProtocolParameter AddEmptyParameter();
    void RemoveParameters(Predicate<IProtocolParameter> match);
  }

  public interface IProtocolCommandEditor
  {
    event Action<string> OnCommandUpdated;
    void SetCurrentCommand(IProtocolCommand command);

    string CommandText { get; }

    /// <summary>
    /// WinForms control the host embeds to show the editor.
    /// </summary>
    Control Control { get; }
  }

  public interface IProtocolParameter
  {
    string ParameterName { get; set; }
    string ParameterValue { get; set; }
    bool CorrectAfterInput();

    int LengthLimit { get; set; }
    ParameterLengthType LengthLimitType { get; set; }
  }

  public interface IProtocolResponse
  {
    bool IsBroken { get; }

    List<LogFormatRecord> LogString { get; }
  }

  public interface IProtocolTransport
  {
    System.Threading.Tasks.Task<IProtocolResponse> ReadAnswerAsync();
    System.Threading.Tasks.Task SendCommandAsync(IProtocolCommand command, System.Threading.CancellationToken token);

    void Close();
  }
}
