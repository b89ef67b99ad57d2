/*
 * Contracts shared between the host and plugins. IActionEndpoint lets a plugin send commands,
 * either built or from a named template with parameters, take queued responses, open or close the
 * connection, stop, and call actions on other plugins. INotify receives log text and
 * TransportState changes.
 */
using System.Collections.Generic;
using System.Threading;
using Zalnovel.Tools.Upc.Common.Protocol;

namespace Zalnovel.Tools.Upc.Common
{
  public interface IActionEndpoint
  {
    /// <summary>
    /// Token a plugin can watch to notice that Stop was requested.
    /// </summary>
    CancellationToken StopToken { get; }

    void Stop();
    void SendCommand(IProtocolCommand command, CancellationToken token);
    void SendCommand(string templateName, Dictionary<string, string> tempateParams, CancellationToken token);
    string DequeueResponse(CancellationToken token);
    void OpenConnection();
    void CloseConnection();
    object ExecuteAction(string plugin, string name, object[] parameters);
  }

  public interface INotify
  {
    void WriteLog(string msg);
    void ReportTransportState(TransportState st);
  }

  public enum TransportState
  {
    Idle,
    WaitSend,
    WaitAck,
    Success,
    Pending,
    TcoStart,
    TcoRsDataSend,
    TcoStop
  }
}
