/*
 * Builds the requests the client sends, each as one self-closing XML element. XMLMessage holds an
 * element name and a dictionary of attributes. OutgoingMessage renders them as <name key="value"
 * .../> with escaped values. It then encodes that text as UTF-8 followed by a single zero byte,
 * which is the delimiter XMLClient splits incoming data on. Each subclass constructor only fixes
 * the element name and fills in attributes from its arguments. Sending one is therefore: construct
 * it, then read AsUTF8.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Rendario.Chess.PocketChessPlanet
{
	public class XMLMessage
	{
		protected string name = string.Empty;
		protected Dictionary<string, string> attribs = new Dictionary<string, string>();

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Keys are lowercased on both get and set, so "Login" and "login" reach the same entry; a
		/// missing key reads as null instead of throwing. Subclasses write to attribs directly with
		/// keys that are already lowercase.
		/// </summary>
		public string this[string key]
		{
			get
			{
				string lower = key.ToLower();
				if( attribs.ContainsKey( lower ) )
					return attribs[lower];
				return null;
			}
			set { attribs[key.ToLower()] = value; }
		}
	}

	public class OutgoingMessage : XMLMessage
	{
		/// <summary>
		/// Attributes appear in the dictionary's enumeration order. Only the values go through
		/// SecurityElement.Escape, so quotes, ampersands and angle brackets in a value become
		/// entities, while keys and the element name are written unchanged. Example: name "shout"
		/// with msg a&lt;b gives &lt;shout msg="a&amp;lt;b"/&gt;.
		/// </summary>
		private string GetXMLBody()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append( '<' );
			builder.Append( this.Name );
			foreach( KeyValuePair<string, string> p in attribs )
				builder.Append( string.Format(" {0}=\"{1}\"", p.Key, System.Security.SecurityElement.Escape( p.Value )) );
			builder.Append( "/>" );
			return builder.ToString();
		}

		public byte[] AsUTF8
		{
			get
			{
				string message = GetXMLBody();

				// The array is sized by the byte count, not the string length, because non-ASCII
				// characters take several UTF-8 bytes. The one extra slot holds the terminating
				// zero that marks where the message ends.
				int len = Encoding.UTF8.GetByteCount( message );
				byte[] result = new byte[len + 1];
				Encoding.UTF8.GetBytes( message, 0, message.Length, result, 0 );
				result[len] = 0;

				return result;
			}
		}
	}

	// connect ver=".1" lang="en"/>
	public class ConnectOutgoingMessage : OutgoingMessage
	{
		public ConnectOutgoingMessage( string version, string language )
		{
			name = "connect";
			attribs["ver"] = version;
			attribs["lang"] = language;
		}
	}

	// login login="" pass=""/>
	public class LoginOutgoingMessage : OutgoingMessage
	{
		/// <summary>
		/// The password goes out as an ordinary attribute value, escaped only for XML characters.
		/// </summary>
		public LoginOutgoingMessage( string login, string pwd )
		{
			name = "login";
			attribs["login"] = login;
			attribs["pass"] = pwd;
		}
	}
	
	// guest/>
	public class GuestOutgoingMessage : OutgoingMessage
	{
		public GuestOutgoingMessage() 
		{
			name = "guest";
		}
	}

	// disconnect/>
	public class DisconnectOutgoingMessage : OutgoingMessage
	{
		public DisconnectOutgoingMessage() 
		{
			name = "disconnect";
		}
	}

	// register login="login1" pass="1" realname="RealName" realsecname="RealMiddleName"
	//			realsurname="RealSurname" showrealname="false" sex="male" privatemail="<e-mail>"
	//			email="32" />
	public class RegisterOutgoingMessage : OutgoingMessage
	{
		/// <summary>
		/// Booleans are written as words: ShowRealName as "true" or "false", and Sex true as
		/// "male", false as "female". Email fills privatemail, and PublicEmail fills email.
		/// </summary>
		public RegisterOutgoingMessage( RegistrationData data )
		{
			name = "register";
			attribs["login"] = data.Login;
			attribs["pass"] = data.Password;
			attribs["realname"] = data.Name;
			attribs["realsecname"] = data.SecondName;
			attribs["realsurname"] = data.LastName;
			attribs["showrealname"] = data.ShowRealName ? "true" : "false";
			attribs["sex"] = data.Sex ? "male" : "female";
			attribs["privatemail"] = data.Email;
			attribs["email"] = data.PublicEmail;
		}
	}

	// getchall/>
	public class GetChallengesOutgoingMessage : OutgoingMessage
	{
		public GetChallengesOutgoingMessage()
		{
			name = "getchall";
		}
	}
	
	// getplayers/>
	public class GetPlayersOutgoingMessage : OutgoingMessage
	{
		public GetPlayersOutgoingMessage()
		{
			name = "getplayers";
		}
	}

	// getgames/>
	public class GetGamesOutgoingMessage : OutgoingMessage
	{
		public GetGamesOutgoingMessage()
		{
			name = "getgames";
		}
	}

	// getplayersfilter/>
	public class GetPlayersFilterOutgoingMessage : OutgoingMessage
	{
		public GetPlayersFilterOutgoingMessage() 
		{
			name = "getplayersfilter";
		}
	}

	// shout msg="<message>"/>
	public class ShoutOutgoingMessage : OutgoingMessage
	{
		/// <summary>
		/// The text may hold any characters; those with meaning in markup are escaped when
		/// GetXMLBody renders it.
		/// </summary>
		public ShoutOutgoingMessage( string msg )
		{
			name = "shout";
			attribs["msg"] = msg;
		}
	}

	// tell login="<recepient login>" msg="<message>"/>
	public class TellOutgoingMessage : OutgoingMessage
	{
		/// <summary>
		/// user goes into the login attribute and names the recipient.
		/// </summary>
		public TellOutgoingMessage( string user, string msg )
		{
			name = "tell";
			attribs["login"] = user;
			attribs["msg"] = msg;
		}
	}

	// playersfilter reg="all" minrating="1000" maxrating="2000"/>
	public class PlayersFilterOutgoingMessage : OutgoingMessage
	{
		/// <summary>
		/// A filter Type other than the three handled cases adds no reg attribute; both ratings are
		/// still written with ToString.
		/// </summary>
		public PlayersFilterOutgoingMessage( PlayersFilter filter )
		{
			name = "playersfilter";
			switch( filter.Type )
			{
				case FilterType.Registered:
					attribs["reg"] = "registered";
					break;
				case FilterType.Guests:
					attribs["reg"] = "guests";
					break;
				case FilterType.All:
					attribs["reg"] = "all";
					break;
			}
			attribs["minrating"] = filter.MinRating.ToString();
			attribs["maxrating"] = filter.MaxRating.ToString();
		}
	}

	//<challenge kind="seek"  time="1" inc="0" rated="true" color="auto" />
	//<challenge kind="chall" login="<login>" time="1" inc="0" rated="true" color="auto" />
	public class ChallengeOutgoingMessage : OutgoingMessage
	{
		/// <summary>
		/// A null or empty login makes an open seek with no login attribute, and any other login
		/// makes a direct challenge to that player. Example: (null, 5, 0, true, White) yields
		/// kind="seek" time="5" inc="0" rated="true" color="white". A color outside the three cases
		/// leaves out the color attribute.
		/// </summary>
		public ChallengeOutgoingMessage( string login, int time, int inc, bool rated, ChallengeColor color )
		{
			name = "challenge";
			if( login == null || login == "" )
				attribs["kind"] = "seek";
			else
			{
				attribs["kind"] = "chall";
				attribs["login"] = login;
			}
			attribs["time"] = time.ToString();
			attribs["inc"] = inc.ToString();
			attribs["rated"] = rated ? "true" : "false";
			switch( color )
			{
				case ChallengeColor.Auto:
					attribs["color"] = "auto"; break;
				case ChallengeColor.White:
					attribs["color"] = "white"; break;
				case ChallengeColor.Black:
					attribs["color"] = "black"; break;
			}
		}
	}

	//<acceptch id="<challenge id>"/>
	public class AcceptChallengeOutgoingMessage : OutgoingMessage
	{
		public AcceptChallengeOutgoingMessage( string id )
		{
			name = "acceptch";
			attribs["id"] = id;
		}
	}

	//<declinech id="<challenge id>"/>
	public class DeclineChallengeOutgoingMessage : OutgoingMessage
	{
		public DeclineChallengeOutgoingMessage( string id )
		{
			name = "declinech";
			attribs["id"] = id;
		}
	}

	//<removechall id="<challenge id>"/>
	public class RemoveChallengeOutgoingMessage : OutgoingMessage
	{
		public RemoveChallengeOutgoingMessage( string id )
		{
			name = "removechall";
			attribs["id"] = id;
		}
	}

	//<removechallenges />
	public class RemoveAllChallengesOutgoingMessage : OutgoingMessage
	{
		public RemoveAllChallengesOutgoingMessage() 
		{
			name = "removechallenges";
		}
	}

	//<observe id="<game id>"/>
	public class ObserveOutgoingMessage : OutgoingMessage
	{
		public ObserveOutgoingMessage( string id )
		{
			name = "observe";
			attribs["id"] = id;
		}
	}
	
	//<unobserve id="<game id>"/>
	public class UnobserveOutgoingMessage : OutgoingMessage
	{
		public UnobserveOutgoingMessage( string id )
		{
			name = "unobserve";
			attribs["id"] = id;
		}
	}

	//<leavegame id="<game id>"/>
	public class LeaveGameOutgoingMessage : OutgoingMessage
	{
		public LeaveGameOutgoingMessage( string id )
		{
			name = "leavegame";
			attribs["id"] = id;
		}
	}

	//<movestamp id="<game id>" tick="<local time>"/>
	public class MoveStampOutgoingMessage : OutgoingMessage
	{
		public MoveStampOutgoingMessage( string id, long tick )
		{
			name = "movestamp";
			attribs["id"] = id;
			attribs["tick"] = tick.ToString();
		}
	}
	
	//<move id="<game id>" move="<move in SAN notation>" tick="<local time>"/>
	public class MoveOutgoingMessage : OutgoingMessage
	{public MoveOutgoingMessage( string id, string move, long tick )
		{
			// The move text is copied as given, with no check here, and tick is written as the
			// decimal text of the long.
			name = "move";
			attribs["id"] = id;
			attribs["move"] = move;
			attribs["tick"] = tick.ToString();
		}
	}

	//<stamp tick="<local time>"/>
	public class StampOutgoingMessage : OutgoingMessage
	{
		public StampOutgoingMessage( long tick )
		{
			name = "stamp";
			attribs["tick"] = tick.ToString();
		}
	}

	//<resign id="<game id>"/>
	public class ResignOutgoingMessage : OutgoingMessage
	{
		public ResignOutgoingMessage( string id )
		{
			name = "resign";
			attribs["id"] = id;
		}
	}
	
	//<draw id="<game id>"/>
	public class DrawOutgoingMessage : OutgoingMessage
	{
		public DrawOutgoingMessage( string id )
		{
			name = "draw";
			attribs["id"] = id;
		}
	}

	//<abort id="<game id>"/>
	public class AbortOutgoingMessage : OutgoingMessage
	{
		public AbortOutgoingMessage( string id )
		{
			name = "abort";
			attribs["id"] = id;
		}
	}

	//<declprop id="<game id>"/>
	public class DeclPropOutgoingMessage : OutgoingMessage
	{
		public DeclPropOutgoingMessage( string id )
		{
			name = "declprop";
			attribs["id"] = id;
		}
	}
	
	//<answerping/>
	public class AnswerPingOutgoingMessage : OutgoingMessage
	{
		/// <summary>
		/// Has no attributes, so it renders as the bare element.
		/// </summary>
		public AnswerPingOutgoingMessage()
		{
			name = "answerping";
		}
	}	
	
}
