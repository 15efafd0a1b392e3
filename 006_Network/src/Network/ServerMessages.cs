/*
 * Turns one zero-delimited XML message from the server into an IncomingMessage, or into a
 * GroupIncomingMessage when its root element has child nodes. In both cases attribute names are
 * lowercased through the inherited indexer.
 */
using System;
using System.Text;
using System.Xml;
using System.Collections.Generic;

namespace Rendario.Chess.PocketChessPlanet
{
	public class IncomingMessage : XMLMessage
	{
		private static byte[] headerUTF8Bytes;
		static IncomingMessage()
		{
			string sHeader = @"<?xml version=""1.0"" encoding=""utf-8""?>";
			headerUTF8Bytes = Encoding.UTF8.GetBytes( sHeader );
		}
		public IncomingMessage( XmlNode node )
		{
			this.name = node.Name;
			GetAttributes( node );
		}

		public static IncomingMessage ParseFromUTF8( byte[] utfBytes, int offset, int length )
		{
			if( utfBytes == null || length == 0 || utfBytes.Length == 0 )
				return null;
			
			// Prepends the cached UTF-8 XML declaration so the parser reads the bytes as UTF-8
			// XML.
			byte[] newBytes = new byte[ headerUTF8Bytes.Length + length ];
			Array.Copy( headerUTF8Bytes, 0, newBytes, 0, headerUTF8Bytes.Length );
			Array.Copy( utfBytes, offset, newBytes, headerUTF8Bytes.Length, length );

			System.IO.MemoryStream stream = new System.IO.MemoryStream( newBytes );
			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			// Any failure while loading or wrapping, malformed XML included, returns null instead
			// of throwing; the stream is closed in every case.
			try
			{
				doc.Load( stream );
				XmlNodeList list = doc.GetElementsByTagName( "*" );
				// The first match for "*" in document order is the root element.
				XmlNode node = list[0];
				if( node.ChildNodes.Count == 0 )
					return new IncomingMessage( node );
				else
					return new GroupIncomingMessage( node );
			}
			catch
			{
				return null;
			}
			finally
			{
				stream.Close();
			}
		}

		private void GetAttributes( XmlNode node )
		{
			// Starts with a new dictionary and stores attributes through the lowercasing indexer,
			// so names that differ only in case collapse to the last one read.
			attribs = new Dictionary<string, string>();
			if( node != null )
			{
				XmlAttributeCollection attribs = node.Attributes;
				foreach( XmlAttribute a in attribs )
					this[a.Name] = a.Value;
			}
		}
	}

	public class GroupIncomingMessage : IncomingMessage
	{
		private IncomingMessage[] childMessages;

		public IncomingMessage[] ChildMessages
		{
			get { return childMessages; }
		}

		/// <summary>
		/// Children are wrapped one level deep: each child node becomes a plain IncomingMessage,
		/// and deeper descendants are not turned into messages.
		/// </summary>
		public GroupIncomingMessage( XmlNode node ) : base( node )
		{
			XmlNodeList children = node.ChildNodes;
			childMessages = new IncomingMessage[children.Count];
			for( int i = 0; i < children.Count; i++ )
				childMessages[i] = new IncomingMessage( children[i] );
		}
	}
}
