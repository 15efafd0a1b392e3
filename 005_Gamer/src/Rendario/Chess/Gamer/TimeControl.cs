using System;

namespace Rendario.Chess.Gamer
{
	#region Fields types

	/// <summary>
	/// Identifies TimeControl field type.
	/// </summary>
	public enum TCFieldKind
	{
		/// <summary>
		/// time control information is unknown (?)
		/// </summary>
		Unknown,
		/// <summary>
		/// current field is not used (-)
		/// </summary>
		NotUsed,
		/// <summary>
		/// moves/time (40/120)
		/// </summary>
		MovesInTime,
		/// <summary>
		/// sudden death time (90)
		/// </summary>
		SuddenDeath,
		/// <summary>
		/// incremental time contol (5+20) - 5 starting seconds, additional 20 seconds for each move
		/// </summary>
		Incremental,
		/// <summary>
		/// sandclock time control (*60) - 60 seconds per move
		/// </summary>
		SandClock
	}

	/// <summary>
	/// Encapcupates one time control field.
	/// 'Field' usually mean a string included in string representation of TimeControl between ':' chars.
	/// </summary>
	public abstract class TCField
	{
		/// <summary>
		/// Returns current field's kind.
		/// </summary>
		public abstract TCFieldKind Kind
		{
			get;
		}

		/// <summary>
		/// Parses string representation of TCField and returns instance of type depended of input string.
		/// </summary>
		/// <param name="str">string representation of TCField</param>
		/// <returns>Instance of TCField-derived type or null if string could not be parsed</returns>
		public static TCField ParseField(string str)
		{
			// Returns null for anything unparsable, including a lone '*', a non-number, or a value
			// beyond int, because conversion exceptions are swallowed.
			if (str==null || str.Length==0)
				return null;

			try
			{
				if (str.Length==1)	// TCField can contain 1 character - '?' or '-'
				{ 	
					if (str[0]=='?') 
						return new UnknownTCField(); 
					else if (str[0]=='-') 
						return new NotUsedTCField();
					else 
						return null;
				}

				int s;

				if (str[0]=='*') // TCField has Kind==SandClock
				{
					s=Convert.ToInt32(str.Substring(1));
					return new SandClockTCField(s);
				}

				// '/' takes precedence over '+': "40/120" gives Moves 40 and Seconds 120, "5+20"
				// gives Seconds 5 and IncSeconds 20, and "90" gives SuddenDeath 90.
				int pos=str.IndexOf('/');
				int plus=str.IndexOf('+');
				int m, t;

				if (pos!=-1) // TCField has Kind==MovesInTime
				{
					m=Convert.ToInt32(str.Substring(0,pos));
					t=Convert.ToInt32(str.Substring(pos+1));
					return new MovesInTimeTCField(m,t);
				}
				else if (plus!=-1) // TCField has Kind==Incremental
				{
					s=Convert.ToInt32(str.Substring(0,plus));
					int inc=Convert.ToInt32(str.Substring(plus+1));
					return new IncrementalTCField(s,inc);
				}
				else // TCField has Kind==SuddenDeath
				{
					// Negative numbers also convert here, since Convert.ToInt32 accepts a sign.
					s=Convert.ToInt32(str);
					return new SuddenDeathTCField(s);
				}
			}
			catch
			{
				return null; // string could not be parsed
			}
		}

	}

	/// <summary>
	/// Identifies time control for which event type is not known.
	/// </summary>
	public class UnknownTCField : TCField
	{
		/// <summary>
		/// Returns current field's kind (TCFieldKind.Unknown for current type)
		/// </summary>
		public override TCFieldKind Kind
		{
			get
			{
				return TCFieldKind.Unknown;
			}
		}
	}

	/// <summary>
	/// Idendifies time control for which there are no time limits for players.
	/// </summary>
	public class NotUsedTCField : TCField
	{
		/// <summary>
		/// Returns current field's kind (TCFieldKind.NotUsed for current type)
		/// </summary>
		public override TCFieldKind Kind
		{
			get
			{
				return TCFieldKind.NotUsed;
			}
		}
	}

	/// <summary>
	/// Base class for TCFields, containing information about seconds.
	/// </summary>
	public abstract class WithSecondsTCField : TCField
	{
		/// <summary>
		/// Stores information about seconds for current time control.
		/// </summary>
		public int Seconds;
	}

	/// <summary>
	/// Identifies traditional (moves\time) time control.
	/// </summary>
	public class MovesInTimeTCField : WithSecondsTCField
	{
		/// <summary>
		/// Stores information about moves for current time control.
		/// </summary>
		public int Moves;

		/// <summary>
		/// Returns current field's kind (TCFieldKind.MovesInTime for current type)
		/// </summary>
		public override TCFieldKind Kind
		{
			get
			{
				return TCFieldKind.MovesInTime;
			}
		}

		/// <summary>
		/// Creates instance of MovesInTimeTCField initialized using parameters.
		/// </summary>
		/// <param name="moves">count of moves for time control</param>
		/// <param name="seconds">seconds for moves</param>
		public MovesInTimeTCField(int moves, int seconds)
		{
			Moves=moves;
			Seconds=seconds;
		}
	}

	/// <summary>
	/// Identifies BLITZ time control.
	/// </summary>
	public class SuddenDeathTCField : WithSecondsTCField
	{
		/// <summary>
		/// Creates instance of MovesInTimeTCField initialized using parameters.
		/// </summary>
		/// <param name="seconds">seconds for moves</param>
		public SuddenDeathTCField(int seconds)
		{
			Seconds=seconds;
		}

		/// <summary>
		/// Returns current field's kind (TCFieldKind.SuddenDeath for current type)
		/// </summary>
		public override TCFieldKind Kind
		{
			get
			{
				return TCFieldKind.SuddenDeath;
			}
		}
	}

	/// <summary>
	/// Identifies incremental time control.
	/// </summary>
	public class IncrementalTCField : WithSecondsTCField
	{
		/// <summary>
		/// Stores information about seconds to add to player's clock after each move for current time control.
		/// </summary>
		public int IncSeconds;
		/// <summary>
		/// Creates instance of MovesInTimeTCField initialized using parameters.
		/// </summary>
		/// <param name="seconds">seconds for moves</param>
		/// <param name="inc">seconds to add to player's clock after each move</param>
		public IncrementalTCField(int seconds, int inc)
		{
			Seconds=seconds;
			IncSeconds=inc;
		}
		/// <summary>
		/// Returns current field's kind (TCFieldKind.Incremental for current type)
		/// </summary>
		public override TCFieldKind Kind
		{
			get
			{
				return TCFieldKind.Incremental;
			}
		}
	}

	/// <summary>
	/// Identifies sandclock (time per move) time control.
	/// </summary>
	public class SandClockTCField : WithSecondsTCField
	{
		/// <summary>
		/// Cerates instance of MovesInTimeTCField initialized using parameters.
		/// </summary>
		/// <param name="seconds">seconds for moves</param>
		public SandClockTCField(int seconds)
		{
			Seconds=seconds;
		}
		/// <summary>
		/// Returns current field's kind (TCFieldKind.SandClock for current type)
		/// </summary>
		public override TCFieldKind Kind
		{
			get
			{
				return TCFieldKind.SandClock;
			}
		}
	}

	#endregion // Fields types

	/// <summary>
	/// Encapculates information about game time controls.
	/// 
	/// 'Time control' means a string that is stored in string representation of TimeControl between '[' and ']'. 
	/// Time controls for stages are separated by ':'.
	/// </summary>
	public class TimeControl
	{
		/// <summary>
		/// Every constructor leaves at least one field, so fields[0] always exists.
		/// </summary>
		private TCField[] fields;
		/// <summary>
		/// Returns time control fields (one per stage).
		/// </summary>
		public TCField[] Fields
		{
			get
			{
				return fields;
			}
		}

		/// <summary>
		/// Returns instance of TimeControl with "unknown" time controls (equals to TimeControl("?")).
		/// </summary>
		public static TimeControl Unknown
		{
			get
			{
				return new TimeControl();
			}
		}

		/// <summary>
		/// Checks if given instance of TimeControl is unknown.
		/// </summary>
		public bool IsUnknown
		{
			get
			{
				// Only the first field is tested; Check allows Unknown only as the sole field.
				if (this.fields[0] is UnknownTCField)
					return true;
				else 
					return false;
			}
		}

		/// <summary>
		/// Sets current instance of TimeControl to 'unknown' (equals to TimeControl("?")).
		/// </summary>
		public void SetUnknown()
		{
			this.fields=new TCField[]{new UnknownTCField()};
		}

		/// <summary>
		/// Creates instance of TimeControl instantiated to "unknown" (variant TimeControl("?")).
		/// </summary>
		public TimeControl()
		{
			SetUnknown();
		}

		/// <summary>
		/// Creates instance of TimeControl and initializes TimeControl fields parsing string representation.
		/// </summary>
		/// <param name="str">String representation (like "90" or "40/120:20/60:30+30")</param>
		public TimeControl(string str)
		{
			Parse(str);
		}

		/// <summary>
		/// Creates instance of TimeControl by copying fields from another instance of TimeControl.
		/// </summary>
		/// <param name="from"></param>
		public TimeControl(TimeControl from)
		{
			// Each field is rebuilt from its Kind, so the copy shares no field objects with the
			// source.
			this.fields=new TCField[from.fields.Length];
			for (int i=0; i<from.fields.Length; i++)
			{
				TCField item=from.fields[i];
				switch (item.Kind)
				{
					case TCFieldKind.Unknown: this.fields[i]=new UnknownTCField(); break;
					case TCFieldKind.NotUsed: this.fields[i]=new NotUsedTCField(); break;
					case TCFieldKind.MovesInTime: 
						this.fields[i]=new MovesInTimeTCField(((MovesInTimeTCField)item).Moves,
																								 ((MovesInTimeTCField)item).Seconds); break;
					case TCFieldKind.Incremental: 
						this.fields[i]=new IncrementalTCField(((IncrementalTCField)item).Seconds, 
																									((IncrementalTCField)item).IncSeconds); break;
					case TCFieldKind.SuddenDeath:
						this.fields[i]=new SuddenDeathTCField(((SuddenDeathTCField)item).Seconds); break;
					case TCFieldKind.SandClock:
						this.fields[i]=new SandClockTCField(((SandClockTCField)item).Seconds); break;
				}
			}
		}

		/// <summary>
		/// Calculates time to first time control using TimeControl held currently.
		/// </summary>
		/// <returns>Seconds of the first time control, or null if time control information is not present</returns>
		public int? TimeToFirstTimeControl
		{
			get
			{
				// Every other kind derives from WithSecondsTCField, so the cast holds. For
				// incremental stages this is the starting time, and for sandclock it is the time
				// per move.
				if (this.fields[0] is UnknownTCField || this.fields[0] is NotUsedTCField) 
					return null;
				return ((WithSecondsTCField)this.fields[0]).Seconds;
			}
		}

		#region Parse staff

		private void Parse(string str)
		{
			if (str==null || str==String.Empty)
			{
				SetUnknown();
				return;
			}

			// There is one field per ':' part: "40/120:20/60:30+30" gives three fields. A part
			// that fails to parse leaves null, which Check rejects, resetting the whole control to
			// unknown.
			this.fields=new TCField[str.Split(':').Length];
			int i=0;
			foreach (string f in str.Split(':'))
			{
				this.fields[i++]=TCField.ParseField(f);
			}
			if (!Check())
				SetUnknown();
		}

		private bool Check()
		{
			if (this.fields==null || this.fields.Length==0)
				return false;

			bool presentUnknown=false, presentNotUsed=false;
			bool presentSandClock=false;
			int presentSuddenDeath=0;
			int presentIncremental=0;

			for (int i=0; i<fields.Length; i++)
			{
				if (this.fields[i]==null)
					return false;

				if (this.fields[i] is UnknownTCField) presentUnknown=true;
				if (this.fields[i] is NotUsedTCField) presentNotUsed=true;
				if (this.fields[i] is SandClockTCField) presentSandClock=true;
				if (this.fields[i] is SuddenDeathTCField) presentSuddenDeath++;
				if (this.fields[i] is IncrementalTCField) presentIncremental++;
			}

			// The '?', '-' and '*' forms are valid only alone, so "?:90" is rejected.
			if (presentUnknown || presentNotUsed || presentSandClock)
				if (this.fields.Length==1)
					return true;
				else return false;

			// Only moves/time stages remain, for example "40/120:20/60".
			if (presentSuddenDeath+presentIncremental==0)
				return true;

			// At most one sudden-death or incremental stage is allowed.
			if (presentSuddenDeath+presentIncremental>1)
				return false;

			// That single stage must be last: "40/120:90" passes and "90:40/120" fails.
			if (this.fields[this.fields.Length-1] is MovesInTimeTCField)
				return false;

			return true;
		}

		#endregion // Parse staff
	}
}
