/*
 * Wraps a socket-library TcpClient to carry a stream of XML messages that are UTF-8 encoded and
 * end in a zero byte. The constructor subscribes private handlers to the TcpClient events and
 * raises them again as this class's own events. The four failure kinds all arrive at
 * OnSocketFailed as a text. Incoming chunks are split at zero bytes, and a tail with no zero yet
 * is held in buffer until a later chunk ends it. Each complete piece goes through
 * IncomingMessage.ParseFromUTF8 and then OnMessageReceived.
 */
using System;

using Rendario.SocketLibrary;

namespace Rendario.Chess.PocketChessPlanet
{
	public class XMLClient
	{
		public event MessageReceived OnMessageReceived;
		public event SocketFailed OnSocketFailed;
		public event SocketConnected OnSocketConnected;
		public event SocketDisconnected OnSocketDisconnected;

		private string ip;
		public string IP
		{
			get { return ip; }
			set { ip = value; }
		}
		private int port;
		public int Port
		{
			get { return port; }
			set { port = value; }
		}

		public bool Connected
		{
			get { return client.Connected; }
		}

		private TcpClient client;
		// TCP буфр для небольшого числа полседних байтов.
		private int bufferUsed;
		private byte[] buffer = new byte[ 1024000 ];

		public XMLClient( string ip, int port )
		{
			this.ip = ip;
			this.port = port;

			// Выставляем слушатели событий сокета.
			client = new TcpClient();
			client.OnSocketMessage += new TcpClient.NewSocketMessage( client_OnSocketMessage );
			client.OnSocketConnected += new TcpClient.SocketConnected( client_OnSocketConnected );
			client.OnSocketDisconnect += new TcpClient.SocketDisconnect( client_OnSocketDisconnect );
			client.OnHostFailed += new TcpClient.HostFailed( client_OnHostFailed );
			client.OnPortFailed += new TcpClient.PortFailed( client_OnPortFailed );
			client.OnSocketException += new TcpClient.SockException( client_OnSocketException );
			client.OnClientException += new TcpClient.ClientExceptionHandler( client_OnClientException );
		}

		void client_OnSocketConnected( object sender, EventArgs args )
		{
			if( OnSocketConnected != null )
				OnSocketConnected();
		}

		void client_OnClientException( object sender, SocketExceptionArgs args )
		{
			if( OnSocketFailed != null )
				OnSocketFailed( args.ErrorMessage );
		}

		void client_OnSocketException( object sender, SocketExceptionArgs args )
		{
			if( OnSocketFailed != null )
				OnSocketFailed( args.ErrorMessage );
		}

		void client_OnPortFailed( object sender, EventArgs args )
		{
			if( OnSocketFailed != null )
				OnSocketFailed( "Port failed" );
		}

		void client_OnHostFailed( object sender, EventArgs args )
		{
			if( OnSocketFailed != null )
				OnSocketFailed( "Host failed" );
		}

		void client_OnSocketDisconnect( object sender, EventArgs args )
		{
			if( OnSocketDisconnected != null )
				OnSocketDisconnected();
		}

		/// <summary>
		/// Splits one received chunk at zero bytes. If a tail is pending, the chunk's bytes up to
		/// its first zero complete it, and then the loop emits each later piece and stores any
		/// remainder. Example: the chunk "ab\0cd\0ef" (length 8) emits "ab" and "cd", then stores
		/// "ef" with bufferUsed 2; a next chunk "gh\0" completes "efgh". A piece that fails to
		/// parse reaches OnMessageReceived as null.
		/// </summary>
		void client_OnSocketMessage( object sender, SocketMessageArgs args )
		{
			byte[] bytes = args.SocketMessage;
			int length = args.Length;
			int index = -1;

			if( bufferUsed > 0 )
			{
				// The search covers the whole array, so a zero found at or past length, outside
				// the valid bytes, counts as no terminator.
				index = Array.IndexOf<byte>( bytes, 0, 0 );
				if( index == -1 || index >= length )
				{
					Array.Copy( bytes, 0, buffer, bufferUsed, length );
					bufferUsed += length;
					return;
				}
				else
				{
					Array.Copy( bytes, 0, buffer, bufferUsed, index );
					bufferUsed += index;
					IncomingMessage msg = IncomingMessage.ParseFromUTF8( buffer, 0, bufferUsed );
					if( OnMessageReceived != null )
						OnMessageReceived( msg );					
					bufferUsed = 0;
				}
			}

			// index is the position of the last zero consumed, or -1 for a fresh chunk, so each
			// piece starts at index + 1.
			while( true )
			{
				Int32 nextZero = -1;
				if( index + 1 <= bytes.Length - 1 )
					nextZero = Array.IndexOf<byte>( bytes, 0, index + 1 );
				if( nextZero == -1 || nextZero >= length )
				{
					nextZero = length;
					// When the chunk ends exactly on a zero, the remainder is empty and nothing is
					// buffered.
					if( nextZero - index <= 1 )
						break;
					Array.Copy( bytes, index + 1, buffer, 0, nextZero - index - 1 );
					bufferUsed = nextZero - index - 1;
					break;
				}
				else
				{
					IncomingMessage msg = IncomingMessage.ParseFromUTF8( bytes, index + 1, nextZero - index - 1 );
					if( OnMessageReceived != null )
						OnMessageReceived( msg );
					index = nextZero;
				}
			}
		}

		public bool Connect()
		{
			client.Host = ip;
			client.Port = port;
			// Drops any partial message left over from an earlier connection.
			bufferUsed = 0;
			return client.Connect();
		}

		public void Disconnect()
		{
			client.Disconnect();
		}

		public bool SendMessage( OutgoingMessage message )
		{
			byte[] buf = message.AsUTF8;
			return client.Send( buf, buf.Length );
		}

		public bool SendMessageSync( OutgoingMessage message )
		{
			byte[] buf = message.AsUTF8;
			return client.SendSync( buf, buf.Length );
		}
	}
}
