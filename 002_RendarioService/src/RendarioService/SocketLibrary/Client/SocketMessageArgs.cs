using System;
namespace Rendario.SocketLibrary
{
	/// <summary>
	/// Contains information about message and socket.
	/// </summary>
	public class SocketMessageArgs:EventArgs
	{
		#region Private
		private byte[] _socketMessage;
		private BasicTcpSocket _socket;
		private int _length;
		#endregion
		#region Constructors
		public SocketMessageArgs(BasicTcpSocket socket,byte[] socketMessage, int length)
		{
			_socketMessage = socketMessage;
			_socket = socket;
			_length = length;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Gets or sets socket message.
		/// </summary>
		public byte[] SocketMessage
		{
			get{return _socketMessage;}
			set{_socketMessage = value;}
		}
		/// <summary>
		/// Gets or sets BasicTcpSocket object.
		/// </summary>
		public BasicTcpSocket Socket
		{
			get{return _socket;}
			set{_socket = value;}
		}
		public int Length
		{
			get{ return _length;}
		}
		#endregion
	}
}
