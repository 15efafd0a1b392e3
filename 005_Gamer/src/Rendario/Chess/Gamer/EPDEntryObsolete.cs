using System;
using System.Text;

namespace Rendario.Chess.Gamer
{
	/// <summary>
	///     Represents an EPD (Extended Position Description) entry.
	///     Its format are similar to the FEN format, but you don't 
	///     need to tell about a half-move clock and the move number.
	///     Instead there you can tell about commands, like with the PGN format.
	/// </summary>
	public class EPDEntryObsolete : Generator
	{
		private static int defaultPoints = 10;

		/// <summary>
		///     Item:	Instance of the RMove class
		///     Format:	Right Move
		///     Meaning:	This is the move, good player must found
		/// </summary>
		protected RMove bestMove;

		/// <summary>
		///     Item:	String
		///     Format:	Symbols off the Alphabet and Numbers
		///     Meaning:	Identifier of position (to some extent)
		/// </summary>
		protected string id;

		/// <summary>
		///     Item:	Integer
		///     Format:	Number >= 0
		///     Meaning:	How many points do you get, when you found a right move.
		/// </summary>
		protected int points;

		/// <summary>
		///     When you find a right move, you'll get this points
		/// </summary>
		public int Points
		{
			get
			{
				return points;
			}
		}

		/// <summary>
		///     Create an epd entry from standard formatted string
		/// </summary>
		/// <param name="str">the string with the epd entry</param>
		public EPDEntryObsolete(string str)
		{
			// Set before parsing so a "points" command can override it.
			points = defaultPoints;
			int pointer = LoadFEN(str);

			// A pointer at the end of the string or beyond it means there are no commands after
			// the position.
			if (pointer > str.Length) return;
			int part = 0;
			StringBuilder buffer = null;
			string opcode = null;
			StringBuilder operand = null;
			string ops = null;
			// Commands read as "opcode operand;". Only ';' ends an operand, so operands may
			// contain spaces. A last command without ';' is never processed.
			for (; pointer < str.Length; pointer++)
			{
				char ch = str[pointer];
				switch (part)
				{
					case 0:
						if (ch != ' ')
						{
							part = 1;
							buffer = new StringBuilder();
							buffer.Append(ch);
						}
						break;

					case 1:
						if (ch == ' ')
						{
							opcode = buffer.ToString();
							part = 2;
						}
						else
						{
							buffer.Append(ch);
						}
						break;

					case 2:
						if (ch != ' ')
						{
							part = 3;
							operand = new StringBuilder();
							operand.Append(ch);
						}
						break;
					case 3:
						if (ch == ';')
						{
							ops = operand.ToString();
							part = 0;
							ProcessCommand(opcode, ops);
						}
						else
						{
							operand.Append(ch);
						}
						break;

					default:
						throw new Exception("EPDEntry::EPDEntry : " +
							"Error reading .EPD file");
				}
			}	
		}

		/// <summary>
		///     Process the command string (given by cmd) according to
		///     its operand (given by txt).
		/// </summary>
		/// <param name="cmd">an epd entry's opcode</param>
		/// <param name="txt">an epd entry's operand</param>
		public void ProcessCommand(string cmd, string txt)
		{		
			if (cmd == null) throw new ArgumentNullException("cmd");
			if (txt == null) throw new ArgumentNullException("txt");

			// Unknown opcodes are ignored.
			switch (cmd)
			{
				// "bm" and "pm" both set the expected move, so whichever comes last wins.
				case "bm":
				case "pm":
					bestMove = new RMove(txt);
					break;
				case "id":
					id = txt;
					break;
				case "points":
					// Throws FormatException or OverflowException if the operand is not a valid
					// Int32.
					points = Convert.ToInt32(txt);
					break;
			}
		}

		/// <summary>
		///     Is suggested move same as in epd entry? 
		/// </summary>
		/// <param name="from">index of a cell, from the pawn moves</param>
		/// <param name="to">index of a cell, to which the pawn moves</param>
		/// <returns>true, if from and to are the same as in bestMove</returns>
		public bool IsRightMove(byte from, byte to)
		{
			// Needs a "bm" or "pm" command to have been read; otherwise bestMove is null.
			if ((bestMove.from == from) && (bestMove.to == to)) 
				return true;
			return false;
		}
	}
}
