/*
 * Adds clock tracking to PGNReader. During ReadPGN the tag hooks reset the state, parse the
 * TimeControl, WhiteClock and BlackClock tags, and give any clock still unset the control's
 * TimeToFirstTimeControl. LnGetClocks returns both clocks at the current move from "clk" commands
 * or the clock tags when present, and otherwise replays "emt" elapsed times from the starting
 * clocks through the time-control periods. AddMoveAsVariant stores a move together with its clock
 * reading.
 */
using System;
using Rendario.Utility;

namespace Rendario.Chess.Gamer
{
	#region TimeController
	/// <summary>
	/// TimeController extension to the Nota
	/// Controls Time in PGN with time controls and clock TAGs
	/// </summary>
	public class TimeController : PGNReader
	{
		private TimeControl timeControl;
		/// <summary>
		/// Starting clocks in seconds; null means not given or not parseable until OnTagsEnd fills
		/// them in.
		/// </summary>
		private int? whiteClock, blackClock;

		public TimeController()
			: base()
		{
			Init();
		}

		public TimeController(TimeController from)
			: base(from)
		{
			this.timeControl = new TimeControl(from.timeControl);
			this.whiteClock = from.whiteClock;
			this.blackClock = from.blackClock;
		}
		#region initialization, reset...
		/// <summary>
		/// Private to this class and separate from PGNReader's Init, which base() and base.Reset()
		/// run first.
		/// </summary>
		private void Init()
		{
			this.whiteClock = null;
			this.blackClock = null;
			this.timeControl = TimeControl.Unknown;
		}

		public override void Reset()
		{
			base.Reset();
			Init();
		}
		#endregion
		protected override void OnTagsStart()
		{
			base.OnTagsStart();
			// Clears the previous game's clock state before the new tags arrive.
			Init();
		}

		protected override void OnTagsEnd()
		{
			base.OnTagsEnd();
			// A clock tag that was missing or failed to parse falls back to the first period's
			// time.
			if (whiteClock == null)
			{
				whiteClock = this.timeControl.TimeToFirstTimeControl;
			}

			if (blackClock == null)
			{
				blackClock = this.timeControl.TimeToFirstTimeControl;
			}
		}

		protected override void OnProcessTag(string tag, string value)
		{
			base.OnProcessTag(tag, value);
			// Empty values keep the defaults; tag names match in any case.
			if (value == null || value == String.Empty)
				return;
			switch (tag.ToLower())
			{
				case "timecontrol":
					timeControl = new TimeControl(value);
					break;
				case "whiteclock":
					// An unparseable clock becomes null instead of failing the read.
					try
					{
						whiteClock = Rendario.Utility.Utils.StringToSeconds(value);
					}
					catch
					{
						whiteClock = null;
					}
					break;
				case "blackclock":
					try
					{
						blackClock = Rendario.Utility.Utils.StringToSeconds(value);
					}
					catch
					{
						blackClock = null;
					}
					break;
			}
		}

		/// <summary>
		/// Add new variant and store the clock for it
		/// </summary>
		/// <param name="mv">Move to add</param>
		/// <param name="time">Milliseconds for this move</param>
		/// <returns></returns>
		public bool AddMoveAsVariant(ref Move mv, int time)
		{
			bool res = this.LnAddAsVariant(ref mv);

			int count = this.LnGetEmbeddedCommandsCount();
			EmbeddedCommand timeToReplace = null;
			// Milliseconds are cut to whole seconds, so 61500 gives 61. An existing "clk" command
			// has its first parameter overwritten; otherwise a new one is added at Counter.
			string timeStr = "[%clk " + Rendario.Utility.Utils.SecondsToString(time / 1000) + "]";
			for (int j = 0; j < count; j++)
			{
				timeToReplace = this.LnGetEmbeddedCommand(j);
				if (timeToReplace.Name == "clk")
				{
					timeToReplace[0] = Rendario.Utility.Utils.SecondsToString(time / 1000);
					return res;
				}
			}
			this.AntAddEmbeddedCommand(this.Counter, timeStr);

			return res;
		}

		/// <summary>
		/// Get clocks for current move
		/// </summary>
		/// <param name="whiteClock">White clock in seconds</param>
		/// <param name="blackClock">Black clock in seconds</param>
		/// <returns>True if succeeded</returns>
		public bool LnGetClocks(ref int whiteClock, ref int blackClock)
		{
			// Direct readings win. Otherwise both clocks start at 0 and stay 0, with false
			// returned, when the first field is unknown, unused or a sand clock.
			if (LnGetClk(ref whiteClock, ref blackClock))
				return true;

			whiteClock = 0;
			blackClock = 0;
			TCField[] fields = timeControl.Fields;
			if (fields[0] is UnknownTCField || fields[0] is NotUsedTCField || fields[0] is SandClockTCField)
				return false;

			int wTCfieldIndex = 0, bTCfieldIndex = 0;
			WithSecondsTCField whiteTCField = fields[wTCfieldIndex] as WithSecondsTCField;
			WithSecondsTCField blackTCField = fields[bTCfieldIndex] as WithSecondsTCField;

			// Both starting clocks must be set, as OnTagsEnd does; Value throws while either is
			// null.
			whiteClock = this.whiteClock.Value;
			blackClock = this.blackClock.Value;
			int moveOffset = movesOffset;
			int crp = startPlayer;
			// Moves each side made before the start position: with movesOffset 23, white has 12
			// and black 11.
			int white = (moveOffset + 1) / 2;			// player with white figures
			int black = moveOffset / 2;

			// Replays plies 1..LnDone, alternating the mover from startPlayer (0 is white) and
			// charging each move's first "emt" time, or 0 if it has none.
			for (int i = 1; i <= LnDone; crp = 1 - crp, i++)
			{
				int curMove = LC[i];
				int timeConsumedOnThisMove = 0;
				int countOnThisMove = AntGetEmbeddedCommandsCount(curMove);
				for (int j = 0; j < countOnThisMove; j++)
				{
					EmbeddedCommand c = AntGetEmbeddedCommand(curMove, j);
					if (c.Name == "emt")
					{
						string a = c.GetParam(0);
						timeConsumedOnThisMove = Rendario.Utility.Utils.StringToSeconds(a);
						break;
					}
				}

				if (crp == 0)
				{					// increase r.M.Num 
					white = white + 1;
					whiteClock = whiteClock - timeConsumedOnThisMove;
					switch (whiteTCField.Kind)
					{
						// After the mover's Moves-th move, the next field's Seconds are added if a
						// next field exists, and the count restarts at 0 either way.
						case TCFieldKind.MovesInTime:
							{
								if (white == ((MovesInTimeTCField)whiteTCField).Moves)
								{
									if (wTCfieldIndex < fields.Length - 1)
									{
										whiteTCField = fields[++wTCfieldIndex] as WithSecondsTCField;
										whiteClock = whiteClock + whiteTCField.Seconds;
									}
									white = 0;
								}
							}
							break;
						// Incremental fields add IncSeconds after every move.
						case TCFieldKind.Incremental:
							whiteClock = whiteClock + ((IncrementalTCField)whiteTCField).IncSeconds;
							break;
					}
				}
				else
				{
					black = black + 1;
					blackClock = blackClock - timeConsumedOnThisMove;
					switch (blackTCField.Kind)
					{
						case TCFieldKind.MovesInTime:
							{
								if (black == ((MovesInTimeTCField)blackTCField).Moves)
								{
									if (bTCfieldIndex < fields.Length - 1)
									{
										blackTCField = fields[++bTCfieldIndex] as WithSecondsTCField;
										blackClock += blackTCField.Seconds;
									}
									black = 0;
								}
							}
							break;
						case TCFieldKind.Incremental:
							blackClock = blackClock + ((IncrementalTCField)blackTCField).IncSeconds;
							break;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Getting clocks directly from clock tags only
		/// </summary>
		/// <param name="whiteClock"></param>
		/// <param name="blackClock"></param>
		/// <returns></returns>
		private bool LnGetClk(ref int whiteClock, ref int blackClock)
		{
			// Before the first move of the line both clock tags are read directly; the tags
			// dictionary ignores case, so "WhiteClock" matches too.
			if (LC[LnCur] <= 0 && this.Tags.ContainsKey("Whiteclock") && this.Tags.ContainsKey("Blackclock"))
			{
				whiteClock = Rendario.Utility.Utils.StringToSeconds(this.Tags["Whiteclock"]);
				blackClock = Rendario.Utility.Utils.StringToSeconds(this.Tags["Blackclock"]);
				return true;
			}

			if (LnDone <= 0)
			{
				return false;
			}

			int curMove = LC[LnCur];
			int count = AntGetEmbeddedCommandsCount(curMove);
			int wC = -1, bC = -1;
			EmbeddedCommand c = null;
			for (int i = 0; i < count; i++)
			{
				c = AntGetEmbeddedCommand(curMove, i);
				if (c.Name == "clk")
				{
					string a = c.GetParam(0);
					// With startPlayer 0, ply 1 is odd and so gives white's clock; the previous
					// ply then supplies the other side's clock.
					if ((LnCur + startPlayer) % 2 == 1)
					{
						wC = Rendario.Utility.Utils.StringToSeconds(a);
						break;
					}
					else
					{
						bC = Rendario.Utility.Utils.StringToSeconds(a);
						break;
					}
				}
			}

			curMove = LC[LnCur - 1];
			count = AntGetEmbeddedCommandsCount(curMove);
			for (int i = 0; i < count; i++)
			{
				c = AntGetEmbeddedCommand(curMove, i);
				if (c.Name == "clk")
				{
					string a = c.GetParam(0);
					if ((LnCur - 1 + startPlayer) % 2 == 1)
					{
						wC = Rendario.Utility.Utils.StringToSeconds(a);
						break;
					}
					else
					{
						bC = Rendario.Utility.Utils.StringToSeconds(a);
						break;
					}
				}
			}
			// False only when neither move had a "clk" command; a clock that was not found keeps
			// the caller's value.
			if (wC == -1 && bC == -1)
			{
				return false;
			}
			if (wC != -1)
			{
				whiteClock = wC;
			}
			if (bC != -1)
			{
				blackClock = bC;
			}
			return true;
		}
	}
	#endregion
}
