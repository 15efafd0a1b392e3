/*
 * Runs a TcpServer and two TcpClients of the socket library over loopback on one fixed port,
 * collecting received text in ArrayList.Synchronized lists so handler additions and the test's
 * reads can overlap. WaitFor polls a condition every 20 ms for up to 5 seconds, so each send is
 * checked by waiting for its message to arrive. The test covers a client send, a direct send from
 * a server-side socket, a broadcast, a client disconnect, closing that socket and stopping the
 * listener.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;
using Rendario.SocketLibrary;
using Xunit;

namespace Rendario.Tests
{
  /// <summary>
  /// L11: the socket library; TcpClient against TcpServer on 127.0.0.1.
  /// </summary>
  public class SocketTests
  {
    private static bool WaitFor(Func<bool> condition)
    {
      DateTime end = DateTime.Now.AddSeconds(5);
      while (!condition() && DateTime.Now < end)
        Thread.Sleep(20);
      // Evaluated once more after the loop, so the result reflects the final state even when the
      // deadline ends the wait.
      return condition();
    }

    [Fact]
    public void ClientAndServerExchangeBroadcastAndStop()
    {
      TcpServer server = new TcpServer(26711);
      ArrayList serverGot = ArrayList.Synchronized(new ArrayList());
      BasicTcpSocket lastClient = null;
      // The server-side socket of the latest connect; after both connects it belongs to the second
      // client, which is why its direct send is awaited in clientGot[1].
      server.ClientSocketConnect += delegate(object s, EventArgs a) { lastClient = (BasicTcpSocket)s; };
      server.ClientSocketMessageReceived += delegate(object s, SocketMessageArgs a) { serverGot.Add(BasicTcpSocket.MessageFromBuffer(a.SocketMessage, a.Length)); };
      server.StartListen();
      Assert.True(server.Listening);

      Rendario.SocketLibrary.TcpClient[] clients = new Rendario.SocketLibrary.TcpClient[2];
      ArrayList[] clientGot = new ArrayList[2];
      for (int i = 0; i < 2; i++)
      {
        ArrayList got = clientGot[i] = ArrayList.Synchronized(new ArrayList());
        clients[i] = new Rendario.SocketLibrary.TcpClient("127.0.0.1", 26711);
        clients[i].OnSocketMessage += delegate(object s, SocketMessageArgs a) { got.Add(BasicTcpSocket.MessageFromBuffer(a.SocketMessage, a.Length)); };
        Assert.True(clients[i].Connect());
      }
      // Connect returning true does not mean the server has counted the client yet, so the count
      // is awaited.
      Assert.True(WaitFor(delegate { return server.ClientsCount == 2; }));

      clients[0].Send("hello");
      Assert.True(WaitFor(delegate { return serverGot.Contains("hello"); }));

      lastClient.Send("direct");
      Assert.True(WaitFor(delegate { return clientGot[1].Contains("direct"); }));

      server.Broadcast("all");
      Assert.True(WaitFor(delegate { return clientGot[0].Contains("all") && clientGot[1].Contains("all"); }));

      // a client that has gone: its socket on the server is closed by Close all the same
      clients[1].Disconnect();
      Assert.True(WaitFor(delegate { return server.ClientsCount == 1; }));
      // The test sends on every poll until Connected turns false.
      Assert.True(WaitFor(delegate { lastClient.Send("gone?"); return !lastClient.Connected; }));
      lastClient.Close();
      // Once closed, the socket is expected to throw ObjectDisposedException on RemoteAddress.
      Assert.Throws<ObjectDisposedException>(delegate { return lastClient.RemoteAddress; });

      server.StopListen();
      Assert.False(server.Listening);
      Thread.Sleep(200);
      Rendario.SocketLibrary.TcpClient late = new Rendario.SocketLibrary.TcpClient("127.0.0.1", 26711);
      // With the listener stopped, a new client's Connect must return false.
      Assert.False(late.Connect());
      foreach (Rendario.SocketLibrary.TcpClient client in clients)
        client.Disconnect();
    }
  }
}
