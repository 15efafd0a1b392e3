/*
 * Wraps one outbound TCP connection and reports results and failures through events instead of
 * throwing. Connect resolves Host, connects to the first resolved address on Port, and starts a
 * receive loop. In that loop WaitForData posts a BeginReceive, and OnDataReceived raises
 * OnSocketMessage and posts the next one. It stops when zero bytes, a disposed socket or a
 * connection reset turns into OnSocketDisconnect followed by Disconnect. Send queues BeginSend
 * between OnBeginSend and OnEndSend, while SendSync blocks. Both return false until Connect has
 * succeeded, and exceptions that are not a SocketException are reported with error code -1.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;

namespace Rendario.SocketLibrary
{
	/// <summary>
	/// Client of TCP/IP protocol.
	/// </summary>
	public class TcpClient:IDisposable
	{
		#region Delegates
		public delegate void BeginSendHandler(object sender,EventArgs args);
		public delegate void ClientExceptionHandler(object sender,SocketExceptionArgs args);
		public delegate void EndSendHandler(object sender, EventArgs args);
		public delegate void HostFailed(object sender,EventArgs args);
		public delegate void NewSocketMessage(object sender,SocketMessageArgs args);
		public delegate void PortFailed(object sender,EventArgs args);
		public delegate void SockException(object sender,SocketExceptionArgs args);
		public delegate void SocketConnected(object sender,EventArgs args);
		public delegate void SocketDisconnect(object sender,EventArgs args);
		#endregion
		#region Events
		public event BeginSendHandler OnBeginSend;
		private void RaiseBeginSendEvent(object sender)
		{
			if(OnBeginSend!=null)
			{
				EventArgs args = new EventArgs();
				OnBeginSend(sender,args);
			}
		}
		public event EndSendHandler OnEndSend;
		private void RaiseEndSendEvent(object sender)
		{
			if(OnEndSend!=null )
			{
				EventArgs args = new EventArgs();
				OnEndSend(sender,args);
			}
		}
		public event NewSocketMessage OnSocketMessage;
		private void RaiseNewSocketMessageEvent(BasicTcpSocket basicClient,byte[] message,int length)
		{
			if(OnSocketMessage !=null)
			{
				SocketMessageArgs args = new SocketMessageArgs(basicClient,message,length);
				// The sender is this client and the args carry the receiving wrapper; only the
				// first length bytes of message hold data from this read.
				OnSocketMessage(this,args);
			}
		}
		public event SocketConnected OnSocketConnected;
		private void RaiseNewSocketConnectedEvent()
		{
			if(OnSocketConnected !=null )
				OnSocketConnected(this,new EventArgs());
		}
		public event SocketDisconnect OnSocketDisconnect;
		private void RaiseNewSocketDisconnectEvent()
		{
			if(OnSocketDisconnect!=null)
				OnSocketDisconnect(this,new EventArgs());
			// Disconnect runs even with no subscribers, so every disconnect notification also
			// shuts down and closes the socket.
			Disconnect();
		}
		public event PortFailed OnPortFailed;
		private void RaisePortFailedEvent()
		{
			if(OnPortFailed!=null)
				OnPortFailed(this,new EventArgs());
		}
		public event HostFailed OnHostFailed;
		private void RaiseHostFailedEvent()
		{
			if(OnHostFailed!=null)
				OnHostFailed(this,new EventArgs());
		}
		public event SockException OnSocketException;
		private void RaiseSocketException(int errorCode,string errorMessage,string exceptionType)
		{
			if(OnSocketException !=null)
			{
				SocketExceptionArgs args = new SocketExceptionArgs(errorCode,errorMessage,exceptionType);
				OnSocketException(this,args);
			}
		}
		public event ClientExceptionHandler OnClientException;
		private void RaiseClientException(int errorCode,string errorMessage,string exceptionType)
		{
			if(OnClientException !=null)
			{
				SocketExceptionArgs args = new SocketExceptionArgs(errorCode,errorMessage,exceptionType);
				OnClientException(this,args);
			}
		}
		#endregion
		#region Private
		private string _host;
		/// <summary>
		/// With this default of -1 left in place, Connect's IPEndPoint constructor throws, and the
		/// error surfaces through OnClientException.
		/// </summary>
		private int _port=-1;
		private Socket _socket;
		#endregion
		#region Constructors
		public TcpClient()
		{}
		/// <summary>
		/// Contsructs object
		/// </summary>
		/// <param name="host">Host that will be connected to.</param>
		public TcpClient(string host)
		{
			_host = host;
		}
		/// <summary>
		/// Contsructs object
		/// </summary>
		/// <param name="host">Host that will be connected to.</param>
		/// <param name="port">Port on that host which will be connected to.</param>
		public TcpClient(string host,int port)
		{
			_host = host;
			_port = port;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Gets or sets host.
		/// </summary>
		public string Host
		{
			get{return _host;}
			set{_host = value;}
		}
		/// <summary>
		/// Gets or sets port.
		/// </summary>
		public int Port
		{
			get{return _port;}
			set{_port = value;}
		}
		/// <summary>
		/// Gets connection status.
		/// </summary>
		public bool Connected
		{
			get
			{
				if(_socket == null)
					return false;
				else
					return _socket.Connected;
			}
		}
		#endregion
		/// <summary>
		/// Attempts to connect to specified server.
		/// </summary>
		/// <returns>true in case of connection is successful.</returns>
		public bool Connect()
		{
			// Already connected returns false without raising any event, so false does not always
			// mean a failed attempt.
			if(Connected)
				return false;
			bool errorDuringConnection = false;
			try
			{
				_socket = new Socket(AddressFamily.InterNetwork,SocketType.Stream,ProtocolType.Tcp);
				IPHostEntry ipHostEntry = Dns.Resolve(Host);
				// Only the first resolved address is tried.
				IPAddress ipAddress = ipHostEntry.AddressList[0];
				IPEndPoint ipEndpoint = new IPEndPoint(ipAddress,Port);
				_socket.Connect(ipEndpoint);
				// The receive loop starts before OnSocketConnected is raised, so data handlers can
				// run before the connected event.
				WaitForData();
			}
				#region Exceptions' handling
			catch(SocketException sockEx)
			{
				// A refused connection maps to OnPortFailed, a lookup with no data maps to
				// OnHostFailed, and any other socket error goes to OnSocketException with its
				// code.
				switch(sockEx.ErrorCode)
				{
					case(ErrorCode.ConnectionRefused):
						errorDuringConnection = true;
						RaisePortFailedEvent();
						break;
					case(ErrorCode.NoDataOfRequestedType):
						errorDuringConnection = true;
						RaiseHostFailedEvent();
						break;
					default:
						errorDuringConnection = true;
						RaiseSocketException(sockEx.ErrorCode,sockEx.Message,sockEx.GetType().Name);
						break;
				}
			}
			catch(ArgumentNullException e)
			{
				errorDuringConnection = true;
				RaiseClientException(-1,e.Message,e.GetType().Name);
			}
			catch(NullReferenceException e)
			{
				errorDuringConnection = true;
				RaiseClientException(-1,e.Message,e.GetType().Name);
			}
			catch(Exception e)
			{
				errorDuringConnection = true;
				RaiseClientException(-1,e.Message,e.GetType().Name);
			}
				#endregion
			if(!errorDuringConnection)
				RaiseNewSocketConnectedEvent();
			else if(_socket != null)
				_socket.Close();
			return !errorDuringConnection;
		}

		/// <summary>
		/// Closes connection to server.
		/// </summary>
		public void Disconnect()
		{
			if(_socket != null)
			{
				try
				{
					if(_socket.Connected)
						_socket.Shutdown(SocketShutdown.Both);
				}
				catch(Exception e)
				{
					// A failing Shutdown is reported, but Close below still runs.
					RaiseClientException(-1,e.Message,e.GetType().Name);
				}
				_socket.Close();
			}
		}

		/// <summary>
		/// Sends message asynchronously to server.
		/// </summary>
		/// <param name="buffer">Data.</param>
		/// <param name="length">Length.</param>
		/// <returns>True if data is sended, otherwise False</returns>
		public bool Send(byte[] buffer,int length)
		{
			// Requires a live connection, a non-empty buffer and a nonzero length; otherwise
			// nothing is sent and false is returned.
			if(_socket != null && _socket.Connected
				&& buffer.Length > 0 
				&& length !=0 )
			{
				// The wrapper carries the socket into OnDataSent and is the sender of OnBeginSend
				// and OnEndSend; true means the send was queued, not completed.
				BasicTcpSocket basicSocket = new BasicTcpSocket(_socket);
				basicSocket.DataBuffer = buffer;
				RaiseBeginSendEvent(basicSocket);
				_socket.BeginSend(buffer,0,length,SocketFlags.None,new AsyncCallback(this.OnDataSent),basicSocket);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Sends message synchronously to server.
		/// </summary>
		/// <param name="buffer">Data.</param>
		/// <param name="length">Length.</param>
		/// <returns>True if data is sended, otherwise False</returns>
		public bool SendSync(byte[] buffer,int length)
		{
			if(_socket != null && _socket.Connected
				&& buffer.Length > 0 
				&& length !=0 )
			{
				// Exceptions from the blocking Send are not caught here and reach the caller.
				_socket.Send(buffer,length, SocketFlags.None);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Sends message to server.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <returns>True if data is sended, otherwise False</returns>
		public bool Send(string message)
		{
			// ASCII encodes one byte per char, so the char count equals the byte count; "abc"
			// gives 3 bytes and length 3.
			return Send(Encoding.ASCII.GetBytes(message),message.Length);
		}
		
		#region Private methods

		private void WaitForData()
		{
			try
			{
				BasicTcpSocket basicClient = new BasicTcpSocket (_socket);
				// The wrapper reaches OnDataReceived as AsyncState, and the read may fill its
				// whole DataBuffer.
				_socket.BeginReceive(basicClient.DataBuffer,0,basicClient.DataBuffer.Length,SocketFlags.None,new AsyncCallback(this.OnDataReceived),basicClient);
			}
			catch(SocketException sockEx)
			{
				RaiseSocketException(sockEx.ErrorCode,sockEx.Message,sockEx.GetType().FullName);
			}
			catch(Exception e)
			{
				RaiseClientException(-1,e.Message,e.GetType().FullName);
			}
		}

		private void OnDataReceived(IAsyncResult asyn)
		{
			try
			{
				BasicTcpSocket socket = asyn.AsyncState as BasicTcpSocket;
				// EndReceive returns the byte count; zero means the peer closed its side.
				int nBytesRec = socket._innerSocket.EndReceive(asyn);
				if (nBytesRec >0 )
				{
					RaiseNewSocketMessageEvent(socket,socket.DataBuffer,nBytesRec);
					// Posting the next receive only after the handlers return keeps a single read
					// outstanding, so messages are raised in arrival order.
					WaitForData();
				}
				else
				{
					RaiseNewSocketDisconnectEvent();
				}

			}
			catch(ObjectDisposedException)
			{
				// A receive still pending when the socket was closed ends here and is reported as
				// a disconnect.
				RaiseNewSocketDisconnectEvent();
			}
			catch(SocketException sockEx)
			{
				// Only a reset counts as a disconnect; other socket errors are reported and no
				// further receive is posted.
				if(sockEx.ErrorCode == ErrorCode.ConnectionReset)
				{
					RaiseNewSocketDisconnectEvent();
				}
				else
				{
					RaiseSocketException(sockEx.ErrorCode,sockEx.Message,sockEx.GetType().FullName);
				}
			}
			catch(Exception e)
			{
				RaiseClientException(-1,e.Message,e.GetType().FullName);
			}
		}

		private void OnDataSent(IAsyncResult asyn)
		{ 
			try
			{
				BasicTcpSocket socket = asyn.AsyncState as BasicTcpSocket;
				socket._innerSocket.EndSend(asyn);
				RaiseEndSendEvent(socket);
			}
			catch(ObjectDisposedException)
			{
				// A send finishing on a closed socket is reported as a disconnect rather than an
				// error.
				RaiseNewSocketDisconnectEvent();
			}
			catch(SocketException sockEx)
			{
				RaiseSocketException(sockEx.ErrorCode,sockEx.Message,sockEx.GetType().FullName);
			}
			catch(Exception e)
			{
				RaiseClientException(-1,e.Message,e.GetType().FullName);
			}
		}
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Dispose only disconnects; event subscribers stay attached.
		/// </summary>
		public void Dispose()
		{
			Disconnect();
		}
		#endregion
	}
}
