using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace Rendario.SocketLibrary
{
	/// <summary>
	/// Low-level TCP/IP server: accepts clients, receives, sends and broadcasts.
	/// </summary>
	public class TcpServer
	{
		#region Delegates
		/// <summary>
		/// Client events pass the BasicTcpSocket as sender. ClientSocketMessageReceived passes this
		/// server and carries the client in its args.
		/// </summary>
		public delegate void BeginClientSendHandler(object sender,EventArgs args);
		public delegate void ClientSocketConnectHandler(object sender, EventArgs args);
		public delegate void ClientSocketDisconnectHandler(object sender, EventArgs args);
		public delegate void ClientSocketExceptionHandler(object sender,SocketExceptionArgs args);
		public delegate void ClientSocketMessage(object sender,SocketMessageArgs args);
		public delegate void EndClientSendHandler(object sender, EventArgs args);
		public delegate void ServerExceptionHandler(object sender, SocketExceptionArgs args);
		public delegate void ServerShutDownHandler(object sender, EventArgs args);
		public delegate void ServerStartUpHandler(object sender, EventArgs args);
		#endregion
		#region Events
		public event BeginClientSendHandler BeginClientSend;
		private void RaiseBeginClientSendEvent(object sender)
		{
			if(BeginClientSend!=null )
			{
				EventArgs args = new EventArgs();
				BeginClientSend(sender,args);
			}
		}
		public event EndClientSendHandler EndClientSend;
		private void RaiseEndClientSendEvent(object sender)
		{
			if(EndClientSend!=null )
			{
				EventArgs args = new EventArgs();
				EndClientSend(sender,args);
			}
		}
		public event ClientSocketMessage ClientSocketMessageReceived;
		private void RaiseClientSocketMessageEvent(BasicTcpSocket clientSocket,byte[] message,int length)
		{
			if(ClientSocketMessageReceived !=null)
			{
				SocketMessageArgs args = new SocketMessageArgs(clientSocket,message,length);
				ClientSocketMessageReceived(this,args);
			}
		}
		public event ClientSocketDisconnectHandler ClientSocketDisconnect;
		private void RaiseClientSocketDisconnectEvent(object sender)
		{
			if(ClientSocketDisconnect!=null)
			{
				EventArgs args = new EventArgs();
				ClientSocketDisconnect(sender,args);
			}
		}
		public event ClientSocketConnectHandler ClientSocketConnect;
		private void RaiseClientSocketConnectEvent(object sender)
		{
			if(ClientSocketConnect != null)
			{
				EventArgs args = new EventArgs();
				ClientSocketConnect(sender,args);
				
			}
		}
		public event ClientSocketExceptionHandler ClientSocketException;
		private void RaiseClientSocketExceptionEvent(object sender, int errorCode,string errorMessage,string exceptionType)
		{
			if(ClientSocketException!=null)
			{
				SocketExceptionArgs args = new SocketExceptionArgs(errorCode,errorMessage,exceptionType);
				ClientSocketException(sender,args);
			}
		}
		public event ServerStartUpHandler ServerStartUp;
		private void RaiseServerStartUpEvent(object sender)
		{
			if(ServerStartUp !=null)
			{
				EventArgs args = new EventArgs();
				ServerStartUp(sender,args);
			}
		}
		public event ServerShutDownHandler ServerShutDown;
		private void RaiseServerShutDownEvent(object sender)
		{
			if(ServerShutDown !=null)
			{
				EventArgs args = new EventArgs();
				ServerShutDown(sender,args);
			}
		}
		public event ServerExceptionHandler ServerException;
		private void RaiseServerExceptionEvent(object sender,int errorCode,string errorMessage,string exceptionType)
		{
			if(ServerException !=null)
			{
				SocketExceptionArgs args = new SocketExceptionArgs(errorCode,errorMessage,exceptionType);
				ServerException(sender,args);
			}
		}
		#endregion
		#region Private
		private Socket _socket;
		private int _port;
		private int _maxPendingConnections;
		private bool _listening;
		private ArrayList _connections;
		#endregion
		#region Const
		/// <summary>
		/// Backlog passed to Listen by default.
		/// </summary>
		public const int MAXPENDINGCONNECTIONS = 10;
		/// <summary>
		/// Port used by the parameterless constructor.
		/// </summary>
		public const int DEFAULTPORT = 26626;
		#endregion
		#region Properties
		/// <summary>
		/// Gets or sets local port.
		/// </summary>
		public int Port
		{
			get{return _port;}
			set{_port = value;}
		}
		/// <summary>
		/// Gets of sets allowed number of pending connections.
		/// </summary>
		public int MaxPendingConnections
		{
			get{return _maxPendingConnections;}
			set{_maxPendingConnections = value;}
		}
		/// <summary>
		/// If true than server will listen incoming connections permanently.
		/// </summary>
		public bool Blocking
		{
			// Reads _socket, which is first assigned by StartListen.
			get{return _socket.Blocking;}
		}
		/// <summary>
		/// If true server is listening now.
		/// </summary>
		public bool Listening
		{
			get{return _listening;}
		}
		public int ClientsCount
		{
			get{return _connections.Count;}
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Constructs new TcpServer object with default port and permitted pending connections values.
		/// Default port is 26626.
		/// Default maximum amount of pending connections is 10.
		/// </summary>
		public TcpServer()
		{
			_port = DEFAULTPORT;
			_maxPendingConnections = MAXPENDINGCONNECTIONS;
			_listening = false;
			// Synchronized wrapper, because accept and disconnect callbacks change the list on
			// socket threads.
			_connections = ArrayList.Synchronized(new ArrayList());
		}
		/// <summary>
		/// Constructs new TcpServer object with specified port.
		/// Default maximum amount of pending connections is 10.
		/// </summary>
		/// <param name="port">Port on that address server will work.</param>
		public TcpServer(int port):this()
		{
			_port = port;
		}

		/// <summary>
		/// Constructs new TcpServer object with specified port and amount of pending connections.
		/// </summary>
		/// <param name="port">Port on that address server will work.</param>
		/// <param name="maxPendingConnections">Amount of pending connections that socket permits.</param>
		public TcpServer(int port,int maxPendingConnections):this()
		{
			_port = port;
			_maxPendingConnections = maxPendingConnections;
		}
		#endregion

		/// <summary>
		/// Starts accepting incoming connections with specified port and maximum pending connections values.
		/// </summary>
		public void StartListen()
		{
			try
			{
				// A restart closes the old listening socket before binding a new one.
				if(_socket != null)
					_socket.Close();
				_socket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
				// Listens on every local IPv4 interface.
				IPEndPoint ipEndpoint = new IPEndPoint(IPAddress.Any,Port);
				_socket.Bind(ipEndpoint);
				_socket.Listen(MaxPendingConnections);
				// Set before BeginAccept, because OnClientConnect drops the accept and does not
				// post another while this is false.
				_listening = true;
				_socket.BeginAccept(new AsyncCallback(OnClientConnect),null);
				RaiseServerStartUpEvent(this);
			}
			catch(Exception e)
			{
				// A failed bind or listen closes the socket and is reported through
				// ServerException.
				if(_socket != null)
					_socket.Close();
				RaiseServerExceptionEvent(this,-1,e.Message,e.GetType().Name);
			}
		}

		/// <summary>
		/// Stops listening incoming connetions.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void StopListen()
		{
			// At first we test if socket was initialized on for listen
			// only if listen was permitted we disconnect all clients and 
			// stop server.
			if(_socket != null && _listening)
			{
				// Cleared first, so the accept that completes when the socket closes returns
				// without posting another one.
				_listening = false;
				// Clients are closed while this server's handlers are still attached. Clear then
				// drops any entries left.
				DisconnectAllSockets();
				RemoveAllClientSocketEvents();
				_connections.Clear();
				_socket.Close();
				// Leaves _socket non-null after a stop, so Blocking and a later StartListen have a
				// socket to work on.
				_socket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
				RaiseServerShutDownEvent(this);
			}
		}

		/// <summary>
		/// Sends message to all connected clients.
		/// </summary>
		/// <param name="message">Message string.</param>
		public void Broadcast(string message)
		{
			// Empty messages are ignored without an event.
			if(message.Length == 0)
				return;
			try
			{
				// Iterates a copy, because disconnect callbacks may remove entries during the
				// loop. The try covers the whole loop, so an exception from one client ends the
				// broadcast for those after it.
				foreach(BasicTcpSocket basicTcpSocket in _connections.Clone() as ArrayList)
				{
					if(basicTcpSocket.Connected)
						basicTcpSocket.Send(message);
				}
			}
			catch(Exception e)
			{
				RaiseServerExceptionEvent(this,-1,e.Message,e.GetType().FullName);
			}
		}
		/// <summary>
		/// Broadcasts the array of bytes to all connected clients.
		/// </summary>
		public void Broadcast(byte[] message,int length)
		{
			// Empty arrays and non-positive lengths are ignored without an event.
			if(message.Length == 0 || length<=0)
				return;
			try
			{
				foreach(BasicTcpSocket basicTcpSocket in _connections.Clone() as ArrayList)
				{
					if(basicTcpSocket.Connected)
						basicTcpSocket.Send(message,length);
				}
			}
			catch(Exception e)
			{
				RaiseServerExceptionEvent(this,-1,e.Message,e.GetType().FullName);
			}
		}

		/// <summary>
		/// Sends message to the client with specified handle.
		/// </summary>
		/// <param name="socketHandle">Socket handle of target client.</param>
		/// <param name="message">Message to send.</param>
		public void Send(int socketHandle,string message)
		{
			if(message.Length == 0)
				return;
			try
			{
				foreach(BasicTcpSocket basicTcpSocket in _connections.Clone() as ArrayList)
				{
					// Only the first client with this handle is sent to. An unknown handle does
					// nothing.
					if(basicTcpSocket.Handle == socketHandle)
					{
						basicTcpSocket.Send(message);
						break;
					}
				}
			}
			catch(Exception e)
			{
				RaiseServerExceptionEvent(this,-1,e.Message,e.GetType().FullName);
			}
		}

		/// <summary>
		/// Sends message to the client with specified handle.
		/// </summary>
		/// <param name="socketHandle">Socket handle of target client.</param>
		/// <param name="message">Message to send.</param>
		/// <param name="length">Amount of sending data.</param>
		public void Send(int socketHandle,byte[] message,int length)
		{
			if(message.Length == 0 || length <=0)
				return;
			try
			{
				foreach(BasicTcpSocket basicTcpSocket in _connections.Clone() as ArrayList)
				{
					if(basicTcpSocket.Handle == socketHandle)
					{
						basicTcpSocket.Send(message,length);
						break;
					}
				}
			}
			catch(Exception e)
			{
				RaiseServerExceptionEvent(this,-1,e.Message,e.GetType().FullName);
			}
		}

		#region Private helper methods

		private void OnClientConnect(IAsyncResult asyn)
		{
			try
			{
				// the accept that StopListen ended
				if(!_listening)
					return;
				Socket newClientSocket = _socket.EndAccept(asyn);
				BasicTcpSocket basicClient = new BasicTcpSocket(newClientSocket);
				// Handlers are attached and the client is listed before BeginWait, so a message or
				// disconnect arriving at once finds both in place.
				basicClient.SocketMessageAvailable +=new BasicTcpSocket.SocketMessageAvailableHandler(newBasicTcpSocket_SocketMessageAvailable);
				basicClient.SocketDisconnect +=new BasicTcpSocket.SocketDisconnectHandler(newBasicTcpSocket_SocketDisconnect);
				basicClient.BeginSend +=new BasicTcpSocket.BeginSendHandler(newBasicTcpSocket_BeginSend);
				basicClient.EndSend +=new BasicTcpSocket.EndSendHandler(newBasicTcpSocket_EndSend);
				basicClient.SocketException +=new BasicTcpSocket.SocketExceptionHandler(newBasicTcpSocket_SocketException);

				_connections.Add(basicClient);
				basicClient.BeginWait();
				// The connect event comes after receiving has begun.
				RaiseClientSocketConnectEvent(basicClient);
			}
			catch(ObjectDisposedException ode)
			{
				RaiseServerExceptionEvent(this,-1,ode.Message,ode.GetType().Name);
			}
			catch(SocketException sockEx)
			{
				RaiseServerExceptionEvent(this,sockEx.ErrorCode,sockEx.Message,sockEx.GetType().Name);
			}
			catch(Exception e)
			{
				RaiseServerExceptionEvent(this,-1,e.Message,e.GetType().Name);
			}
			finally
			{
				// StopListen, synchronized on this, cannot close the socket between the test and the call
				lock(this)
				{
					// Posting the next accept in finally keeps the server accepting after a failed
					// or faulted accept.
					if(_listening)
						_socket.BeginAccept(new AsyncCallback(OnClientConnect),null);
				}
			}
		}

		private void RemoveEvents(BasicTcpSocket theSocket)
		{
			theSocket.SocketMessageAvailable-=new BasicTcpSocket.SocketMessageAvailableHandler(newBasicTcpSocket_SocketMessageAvailable);
			theSocket.SocketDisconnect-=new BasicTcpSocket.SocketDisconnectHandler(newBasicTcpSocket_SocketDisconnect);
			theSocket.BeginSend-=new BasicTcpSocket.BeginSendHandler(newBasicTcpSocket_BeginSend);
			theSocket.EndSend-=new BasicTcpSocket.EndSendHandler(newBasicTcpSocket_EndSend);
			theSocket.SocketException-=new BasicTcpSocket.SocketExceptionHandler(newBasicTcpSocket_SocketException);
		}
		private void RemoveAllClientSocketEvents()
		{
			foreach(BasicTcpSocket objBasicTcpSocket in _connections.Clone() as ArrayList)
			{
				RemoveEvents(objBasicTcpSocket);
			}
		}
		private void DeleteFromConnectionList(BasicTcpSocket theSocket)
		{
			// Held across the loop and RemoveAt, so the index stays valid against other threads
			// using the synchronized list.
			lock(_connections.SyncRoot)
			{
				for (int i=0;i<_connections.Count;i++)
				{
					// Entries are matched by Handle, not by reference. Only the first match is
					// removed, and a missing one is ignored.
					if((_connections[i] as BasicTcpSocket).Handle == theSocket.Handle)
					{
						// Handlers are detached before removal, so the client raises nothing more
						// to this server.
						RemoveEvents(_connections[i] as BasicTcpSocket);
						_connections.RemoveAt(i);
						return;
					}
				}
			}
		}
		private void DisconnectAllSockets()
		{
			foreach(BasicTcpSocket bSocket in _connections.Clone() as ArrayList)
			{
				bSocket.Close();
			}
		}
		private void newBasicTcpSocket_SocketMessageAvailable(object sender, SocketMessageArgs args)
		{
			RaiseClientSocketMessageEvent(sender as BasicTcpSocket,args.SocketMessage,args.Length);
		}
		private void newBasicTcpSocket_SocketDisconnect(object sender, EventArgs args)
		{
			// Removed before the event, so ClientsCount seen by handlers no longer counts this
			// client.
			DeleteFromConnectionList(sender as BasicTcpSocket);
			RaiseClientSocketDisconnectEvent(sender as BasicTcpSocket);

		}
		private void newBasicTcpSocket_BeginSend(object sender, EventArgs args)
		{
			RaiseBeginClientSendEvent(sender);
		}
		private void newBasicTcpSocket_EndSend(object sender,EventArgs args)
		{
			RaiseEndClientSendEvent(sender);
		}
		private void newBasicTcpSocket_SocketException(object sender,SocketExceptionArgs args)
		{
			RaiseClientSocketExceptionEvent(sender,args.ErrorCode,args.ErrorMessage,args.ExceptionType);
		}
		#endregion
	}
}
