using System;
using System.Net.Sockets;

namespace Rendario.Chess.PocketChessPlanet
{
  /// <summary>
  /// Incoming Message Event delegate
  /// </summary>
  /// <param name="message"></param>
  public delegate void MessageReceived(IncomingMessage message);

  /// <summary>
  /// Callback on successful connection
  /// </summary>
  public delegate void SocketConnected();


  /// <summary>
  /// Callback on disconnection
  /// </summary>
  public delegate void SocketDisconnected();

  /// <summary>
  /// Callback on failed socket operaion
  /// </summary>
  /// <param name="error"></param>
  public delegate void SocketFailed(String error);
}
