/*
 * Reads PGN movetext into the inherited Nota game tree and writes the tree back out as PGN text
 * with a tag header. ReadPGN loads an optional FEN position and parses the body one character at a
 * time. Comments, brackets, NAGs, result tokens and moves are recognised there, and each move is
 * resolved against the current position by PGNMove before LnAddAB stores it. Only after that are
 * the tags copied and replayed through the OnTagsStart, OnProcessTag and OnTagsEnd hooks that
 * subclasses override. WritePGNToBuffer emits the tags, then LnWritePGN walks the move store
 * recursively for variations, and WriteComments and AppendWriter share the written and
 * linesWritten counters to wrap lines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Rendario.Chess.Gamer
{
	public class PGNReader : Nota
	{
		#region variables

		/// <summary>
		/// Column budget for movetext: AppendWriter breaks the line before any string that would
		/// bring the running length to 80 or more.
		/// </summary>
		private const int LineLen = 80;

		/// <summary>
		/// Result token written after the movetext; set to "*" by Init and at the start of every
		/// body read, then replaced by a "1-0", "0-1", "1/2-1/2" or "*" token.
		/// </summary>
		private string pgnResult;
		/// <summary>
		/// Promotion letters in both cases, tested against the last character of pawn moves.
		/// </summary>
		private static string nbrqStr;
		/// <summary>
		/// Piece letters in both cases; lowercase 'b' is included, so a string starting with 'b'
		/// that fails as a pawn move is retried in the piece search.
		/// </summary>
		private static string nbrqkStr;
		/// <summary>
		/// Characters that can start a move token: file letters, piece letters and 'O' for
		/// castling; a leading '0' is reached through the digit branch instead.
		/// </summary>
		private static string moveFirstLetter;
		/// <summary>
		/// Matches one embedded command "[%...]" whose inside holds none of the characters ( [ % )
		/// ], so such commands cannot nest or carry those characters.
		/// </summary>
		static string embRegExStr;
		static Regex embRegEx;

		/// <summary>
		/// Characters on the current output line, used by AppendWriter to decide when to wrap; set
		/// to 0 before the body is written.
		/// </summary>
		private int written;

		/// <summary>
		/// Number of lines actually wrote to buffer.
		/// </summary>
		private int linesWritten;
		/// <summary>
		/// Header tags keyed without regard to case, so "Whiteclock" and "WhiteClock" address the
		/// same entry, and Add of a key differing only in case throws.
		/// </summary>
		private Dictionary<string, string> tags = new Dictionary<string, string>(new IgnoreCaseComparer());

		#endregion

		static PGNReader()
		{
			nbrqStr = "NBRQnbrq";
			nbrqkStr = "NBRQKnbrqk";
			moveFirstLetter = "abcdefghABCDEFGHnbrqkNBRQKO";
			embRegExStr = @"(?<emb>\[%[^(\[%)\]]*\])";
			embRegEx = new Regex(embRegExStr, RegexOptions.ExplicitCapture);
		}

		#region properties

		public Dictionary<string, string> Tags
		{
			get
			{
				return tags;
			}
			set
			{
				// Copies the entries into a new case-insensitive dictionary, so later changes to
				// the caller's dictionary are not seen; the getter hands out the live dictionary.
				tags = new Dictionary<string, string>(value, new IgnoreCaseComparer());
			}
		}

		public string PGNResult
		{
			get
			{
				return pgnResult;
			}
			set
			{
				pgnResult = value;
			}
		}

		#endregion

		#region creator

		public PGNReader()
		{
			Init();
		}

		/// <summary>
		/// Init is not called here, so the tags dictionary starts empty and receives exactly the
		/// source's entries.
		/// </summary>
		public PGNReader(PGNReader from)
			: base(from)
		{
			pgnResult = from.pgnResult;
			foreach (KeyValuePair<string, string> kvp in from.tags)
			{
				tags.Add(kvp.Key, kvp.Value);
			}
		}

		/// <summary>
		/// Seeds the seven roster tags with PGN's unknown placeholders and an unfinished result;
		/// Clear first so Reset leaves no tags from the previous game.
		/// </summary>
		private void Init()
		{
			tags.Clear();

			tags.Add("Event", "?");
			tags.Add("Site", "?");
			tags.Add("Date", "????.??.??");
			tags.Add("Round", "?");
			tags.Add("White", "?");
			tags.Add("Black", "?");
			tags.Add("Result", "*");

			pgnResult = "*";
		}

		public override void Reset()
		{
			base.Reset();
			this.Init();
		}
		#endregion

		#region input
		/// <summary>
		/// Read game from byte array of PGN. Also with additional tags (not in body part)
		/// </summary>
		/// <param name="body">PGN body</param>
		/// <param name="tags">Game tags</param>
		public ErrorType ReadPGN(byte[] body, Dictionary<string, string> tags)
		{
			MemoryStream ms = new MemoryStream(body);
			ms.Seek(0L, SeekOrigin.Begin);
			StreamReader sr = new StreamReader(ms, Encoding.Default);

			// read game from body
			ErrorType err;
			// With a FEN tag, the position comes from LoadFEN and the body reader may take the
			// first move number as the move offset; otherwise the game is reset to the initial
			// position.
			if (tags.ContainsKey("FEN"))
			{
				LoadFEN(tags["FEN"]);
				err = ReadPGNBodyFromReader(sr, true);
			}
			else
			{
				Reset();
				err = ReadPGNBodyFromReader(sr, false);
			}
			sr.Close();

			// send tags to the event processor
			OnTagsStart();
			// The whole dictionary is replaced after the body is read, so the hooks see tags after
			// the moves exist, and the Init defaults are lost unless the caller passed them.
			this.tags.Clear();
			foreach (KeyValuePair<string, string> kvp in tags)
			{
				this.tags.Add(kvp.Key, kvp.Value);
				OnProcessTag(kvp.Key, kvp.Value);
			}
			OnTagsEnd();

			return err;
		}

		/// <summary>
		/// Called once per tag between OnTagsStart and OnTagsEnd, in the enumeration order of the
		/// caller's dictionary; empty here.
		/// </summary>
		protected virtual void OnProcessTag(string tag, string value)
		{
		}

		protected virtual void OnTagsStart()
		{
		}

		protected virtual void OnTagsEnd()
		{
		}

		/// <summary>
		/// Returns Ok only after a result token or '*', and only on the next pass of the outer
		/// loop, which reads one more line. A blank line or the end of the stream before that
		/// returns Invalid, and so does any move that PGNMove does not accept.
		/// </summary>
		private ErrorType ReadPGNBodyFromReader(StreamReader sr, bool bFen)
		{
			pgnResult = "*";
			Move mv = new Move();
			string t;

			string line = null;
			bool done = false;

			StringBuilder sb = new StringBuilder();
			bool inComment = false;

			bool waitingForNewLine = false;

			while (true)			// search next line
			{
				line = sr.ReadLine();
				// The done check comes after ReadLine, so a result on the last line still returns
				// Ok even when this read yields null.
				if (done)
					return ErrorType.Ok;

				if (line == null || line.Length == 0)
				{
					done = true;
					return ErrorType.Invalid;
				}

				// after every line, if we're expecting comment, add ' '
				if (inComment && sb.Length > 0 && sb[sb.Length - 1] != ' ')
				{
					sb.Append(' ');
				}

				for (int i = 0; i < line.Length && !done; i++)
				{
					char c = line[i];
					bool moveCheck = false;
					bool numCheck = false;

					if (inComment)
					{    // in comment - all pathces don't work
						if (c == '}')
						{
							inComment = false;
							string cstr = sb.ToString();

							// Embedded commands are cut out of the comment text and stored
							// separately. Match indexes refer to the original string, so diff, the
							// length already removed, shifts later ones: in "a[%x 1]b[%y 2]" the
							// first match (index 1, length 6) goes, and the second, at 8, is
							// removed at 2.
							MatchCollection mc = embRegEx.Matches(cstr);
							int diff = 0;
							foreach (Match m in mc)
							{
								cstr = cstr.Remove(m.Index - diff, m.Length);
								diff += m.Length;
								LnAddEmbeddedCommand(m.Value);
							}

							// Plain comments get type 4; text starting with '%' and two digits,
							// e.g. "%05note", gets type 5 and keeps "note". The prefix is tested
							// before Trim, so a leading space leaves it type 4 with the '%' text
							// intact.
							byte type = 4;
							bool isTyped = false;
							if (cstr.Length >= 3)
							{
								char c0 = cstr[0];
								char c1 = cstr[1];
								char c2 = cstr[2];
								if (c0 == '%' && Char.IsDigit(c1) && Char.IsDigit(c2))
								{
									isTyped = true;
									type = (byte)((c1 - '0') * 10 + (c2 - '0'));	// digits - "bad hack" - but works generally
								}
							}

							cstr = cstr.Trim();
							string str = isTyped ? cstr.Substring(3) : cstr;		// if with "%99" ignore the first 3 chars

							// A comment left empty, such as one that held only embedded commands,
							// adds no text comment.
							if (str.Length > 0)
							{
								LnAddComment(type, str);
							}
						}
						else
						{
							sb.Append(c);
						}
					}
					else if (c == '{')
					{						// comment befor parsing (no comment in comment)
						// A fresh buffer for each comment; braces are not counted inside a
						// comment, so the first '}' ends it.
						inComment = true;
						sb = new StringBuilder();
					}
					else
					{						// not in comment - usual patches
						switch (c)
						{
							// Round and square brackets both call the same line open and close
							// methods.
							case '(':
							case '[':
								LnOpen();
								break;
							case ')':
							case ']':
								LnClose();
								break;
							case '*':
								done = true;
								pgnResult = "*";
								break;
							// NAGs such as "$14" are read past and not stored.
							case '$':			// PGN num beginning
								i++;			// skip $ - no miss char
								for (; i < line.Length; i++)
								{		// skip the digits
									if (!Char.IsDigit(line[i]))
									{
										break;
									}
								}
								i--;			// compensation for by-cycle i++
								break;

							default:
								// Periods, spaces and any other characters reach no branch and are
								// ignored.
								if (moveFirstLetter.IndexOf(c) != -1)
								{	// move beginning
									moveCheck = true;
								}
								else if (Char.IsDigit(c))
								{
									numCheck = true;
								}
								break;
						}

						// After a result token or '*', the for loop stops on its done condition,
						// and the next pass of the outer loop returns Ok.
						if (done) continue;

						if (numCheck)
						{
							// Only the first number after a FEN start is read: "12." sets
							// movesOffset to 2*(12-1) = 22 and "12..." sets 23. A number followed
							// by '-' or '/' is taken as a result and passes; any other follower
							// returns Invalid.
							if (bFen)
							{		// the very beginning for FEN only
								int pos = i;
								while (pos < line.Length && Char.IsDigit(line[pos])) pos++;		// skip integer

								int number = Convert.ToInt32(line.Substring(i, pos - i));	// 1..100500
								int num = 0;

								while (pos < line.Length && line[pos++] == '.')
									num++;			// black gap
								if (num == 1)
								{
									movesOffset = 2 * (number - 1);
								}
								else if (num > 1)
								{
									movesOffset = 2 * (number - 1) + 1;
								}
								else if (line[pos - 1] != '-' && line[pos - 1] != '/')
								{	// no dots and no result ("1-0", "0-1", "1/2-1/2")
									return ErrorType.Invalid;
								}

								bFen = false;
							}

							// A '0' not preceded by a digit is either "0-1" or castling written
							// with zeros, passed on as a move token; a '0' inside a number such as
							// "10." does nothing.
							if (c == '0')
							{		// searching ending
								if (i > line.Length - 2)
								{
									return ErrorType.Invalid;		// "0-1!" 100% at the end
								}
								if (i == 0 || !Char.IsDigit(line[i - 1]))
								{
									// "0-1" has no prefix digits
									if (i <= line.Length - 3)
									{
										// "0-1" занимает место "0" ня конце строки...
										if (line[i + 1] == '-' && line[i + 2] == '1')
										{
											done = true;	// defined
											pgnResult = "0-1";
										}
										else
										{
											moveCheck = true;		// this a rigth pgn move
										}
									}
									else
									{
										moveCheck = true;
									}
								}
							}
							else if (c == '1')
							{
								if (i > line.Length - 2)
								{		// "1-0", "1-1!" - "0" обязательно непоследняя
									return ErrorType.Invalid;
								}
								if (line[i + 1] == '-')
								{		// "1-0" 
									done = true;
									pgnResult = "1-0";
								}
								else if (line[i + 1] == '/')
								{	// "1/2" 
									done = true;
									pgnResult = "1/2-1/2";
								}
							}
						}
						// Takes the token up to a space, bracket, brace or '$', and sets i to its
						// last character so the for loop resumes on the stopper. Any PGNMove
						// result other than Ok, including Wait, aborts the read with Invalid.
						if (moveCheck)
						{
							// A move also closes the window in which a number is read as the FEN
							// move number.
							bFen = false;
							int j = i;
							for (; j < line.Length; j++)
							{
								char ch = line[j];
								if (ch == ' ')
									break;
								if (ch == '(')
									break;
								if (ch == ')')
									break;
								if (ch == '[')
									break;
								if (ch == ']')
									break;
								if (ch == '{')
									break;
								if (ch == '$')
									break;
							}

							t = line.Substring(i, j - i);

							i = j - 1;
							if (PGNMove(t, ref mv) == ErrorType.Ok)
							{
								LnAddAB(ref mv, true);
							}
							else
							{
								return ErrorType.Invalid;
							}
						}
					}
				}
			}
		}

		public ErrorType PGNMove(string str, ref Move mv)
		{
			return PGNMove(this, str, ref mv);
		}

		/// <summary>
		/// Resolves a SAN string to a Move for the side to move in g by checking it against the
		/// board. Returns Ok with mv set, or Wait when a capture or piece move fits more than one
		/// origin. Returns Syntax for more than six cleaned characters or a leading digit other
		/// than '0', and Invalid otherwise. Squares follow the 16-wide layout of RMove.Text: file
		/// is &amp; 7, rank is &amp; 0x70, and a nonzero &amp; 0x88 is off the board.
		/// </summary>
		public static ErrorType PGNMove(Generator g, string str, ref Move mv)
		{
			StringBuilder sb = new StringBuilder();
			string s;
			int to, from, ch;
			byte pc, pc1, pc2;
			ErrorType err = ErrorType.Invalid;
			char c;

			#region clearing
			//		clearing, "String ()" must be replaced...
			for (int i = 0; i < str.Length; i++)
			{
				c = str[i];
				if ((c < 32) || (c > 47))
				{
					if ((c < 58) || (c > 64))
					{
						if (c != 'x')
						{
							if (Char.ToUpper(c) != 'O')
							{
								sb.Append(c);
							}
							else
							{
								sb.Append('0');
							}
						}
					}
				}
			}
			#endregion

			s = sb.ToString();

			if (s.EndsWith("ep"))		// en passant
			{
				s = s.Substring(0, s.Length - 2);
			}

			if (s.Length == 0 || s.Length < 2)		// not a move
			{
				return ErrorType.Invalid;
			}
			if (s.Length > 6 || ((Char.IsDigit(s[0])) && (s[0] != '0')))		// not a pgn
			{
				return ErrorType.Syntax;
			}

			// Board codes are piece type | player << 4, so code >> 4 gives the owner and 1 +
			// colorOffset is the mover's pawn.
			byte pl = g.Player, op = (byte)(1 - g.Player);
			int colorOffset = g.Player << 4;
			#region
			// castling
			if (s[0] == '0')
			{
				// Two zeros mean king side: the rook square must be occupied and files f and g
				// (pc1, pc2) empty. Three mean queen side: the rook square must be occupied and
				// file b empty, with d and c as pc1 and pc2. IsSqAttacked must be false for the
				// king square, pc1 and pc2, and the king lands on pc2.
				int backRank = g.Player == 0 ? 0 : 112;
				int castlcount = 0;
				for (int i = 0; i < s.Length; i++)
				{
					if (s[i] == '0')
					{
						castlcount++;
					}
				}

				from = backRank + 4;

				// "short castling"
				if (castlcount == 2)
				{
					if (g.Board[backRank + 7] != 0)
					{
						pc = g.Board[backRank + 7 + 8];
						pc1 = (byte)(backRank + 5);
						pc2 = (byte)(backRank + 6);
					}
					else
					{
						return ErrorType.Invalid;
					}
				}
				else if (castlcount == 3)
				{
					if (g.Board[backRank + 0] != 0)
					{
						if (g.Board[backRank + 1] != 0)
						{
							return ErrorType.Invalid;
						}
						else
						{
							pc = g.Board[backRank + 8];
							pc1 = (byte)(backRank + 3);
							pc2 = (byte)(backRank + 2);
						}
					}
					else
					{
						return ErrorType.Invalid;
					}
				}
				else
				{
					return ErrorType.Invalid;
				}
				if (((g.Piece[pc] & 0x07) == 7) && (g.Board[pc1] == 0) && (g.Board[pc2] == 0))
				{
					if (!g.IsSqAttacked(from, op, 5) &&		// first square
						!g.IsSqAttacked(pc1, op, 6) &&
						!g.IsSqAttacked(pc2, op, 6))
					{
						mv = g.FormMove(6, (byte)from, pc2);
						return ErrorType.Ok;
					}
					else
					{					// no CASTLING - go out (no more move checking)
						return ErrorType.Invalid;
					}
				}
				return ErrorType.Invalid;
			}
			#endregion
			else if (s[0] >= 'a' && s[0] <= 'h')			// pawn
			{
				pc = 1;
				// The origin of a push is one step back along PawnDir, or two steps when the
				// square between is empty and the origin is on the pawn start rank; from stays
				// 0x88 when no pawn qualifies. A push to the promotion rank needs exactly one
				// promotion letter and other pushes exactly two characters; otherwise control
				// falls through to the piece search.
				if (s[1] >= '1' && s[1] <= '8')				// no pawn capture - simply to position
				{
					to = Utils.LetterDigitToByte(s[0], s[1]);
					from = 0x88;				// really it's not needed
					if (g.Board[to] == 0)
					{
						int mayPlace = to - GeneratorConsts.PawnDir[pl];
						if (g.Board[mayPlace] == 1 + colorOffset)
						{			// pawn-shifted on 1 square
							from = mayPlace;
						}
						else if (g.Board[mayPlace] == 0)
						{		// pawn-shifted on 2 squares - need second check
							mayPlace = mayPlace - GeneratorConsts.PawnDir[pl];
							if (GeneratorConsts.PawnStartRanks[pl] == (mayPlace & 0x70) && g.Board[mayPlace] == 1 + colorOffset)
							{
								from = mayPlace;
							}
						}

						if ((from & 0x88) == 0)
						{
							if ((to & 0x70) != GeneratorConsts.PromotionRanks[pl])
							{
								if (s.Length == 2)
								{
									mv = g.FormMove(pc, (byte)from, (byte)to);
									return ErrorType.Ok;
								}
							}
							else if (s.Length == 3)
							{
								if (Figures.Codes.ContainsKey(s[2]))
								{
									pc = (byte)((byte)Figures.Codes[s[2]] & 0x07); // get shortcut from "LPieceCode
								}
								else
								{
									return ErrorType.Invalid;
								}
								mv = g.FormMove(pc, (byte)from, (byte)to);
								return ErrorType.Ok;
							}
						}
					}
					// not a pawn move - it still may be a piece move
				}
				else if (s[1] >= 'a' && s[1] <= 'h')
				{
					// The two files must be adjacent; ch then becomes the diagonal step, file
					// difference plus PawnDir.
					pc2 = (byte)(1 | (g.Player << 4));
					ch = Char.ToUpper(s[1]) - Char.ToUpper(s[0]);				//  pawn go - left or right
					if (Math.Abs(ch) == 1)
					{
						to = Char.ToUpper(s[1]) - 'A';
						// Short form such as "ed": six ranks from the pawn start rank are scanned
						// on the capturing file for the mover's pawn whose diagonal target is the
						// en passant square or holds an opponent piece. A hit while err is nonzero
						// records the move and sets Ok; a hit while err is zero returns Wait.
						if (s.Length == 2)
						{
							from = GeneratorConsts.PawnStartRanks[pl] + to - ch;		// down a bit

							ch = ch + GeneratorConsts.PawnDir[pl];				// calculating "go on" for white and black  
							for (int i = 1; i <= 6; i++)
							{		// only first square for attack, only 8 for 
								if (g.Board[from] == pc2)
								{
									int target = from + ch;
									pc1 = g.Board[target];				// trying mask attack
									if ((target == g.EnPassant) || (pc1 != 0 && (pc1 >> 4) != g.Player))
									{	// pseudo-attacked = prepare or approve MV
										if (err != 0)
										{
											err = ErrorType.Ok;
											mv = g.FormMove(pc, (byte)from, (byte)target);
										}
										else
										{
											return ErrorType.Wait;
										}
									}				// legal domination
								}
								from = from + GeneratorConsts.PawnDir[pl];			// sloy for capture
							}
						}
						else
						{
											// alert! remind insurance for last additions!
							ch = ch + GeneratorConsts.PawnDir[pl];				// calculating "go on" for white and black  
							// The target rank comes from s[2], or is the promotion rank when the
							// string ends in a promotion letter. For "ed6": to = 3 + (5 << 4) = 83
							// (d6), and from = to - ch is one diagonal step back on file e.
							if (nbrqStr.IndexOf(s[s.Length - 1]) != -1)
							{
								to = to + GeneratorConsts.PromotionRanks[pl];
							}
							else if (s[2] >= '1' && s[2] <= '8')
							{	// perhaps there are only digit left!
								to = to + ((s[2] - '1') << 4);
							}
							else
								to = 0x88;

							if (to != 0x88)
							{
								from = to - ch;		// rigth down -> ok! a6 = b5 - 1
								if (((g.Board[to] != 0 && (g.Board[to] >> 4) == op) ||
									(to == g.EnPassant)) && g.Board[from] == pc2)
								{

									if (nbrqStr.IndexOf(s[s.Length - 1]) != -1)
									{
										pc = (byte)((byte)Figures.Codes[s[s.Length - 1]] & 0x07); // promotion output
										mv = g.FormMove(pc, (byte)from, (byte)to);
										return ErrorType.Ok;
									}
									// found such promotion output on PGNReader level (pc = 0)
									mv = g.FormMove(1, (byte)from, (byte)to);
									err = ErrorType.Ok;		// the piece is found, but the promotion isn't
								}
							}						// no shifts to

						}
					}
				}
				else
				{		// 'a'<= < s[1]  <='h'
					return ErrorType.Invalid;
				}
			}
			// pawns are over, pseudomoves goes out - START; go on for figures

			// search for output like "Qf4"
			if (nbrqkStr.IndexOf(s[0]) != -1)
			{
				// The piece type comes from Figures.Codes; the last two characters give the target
				// square.
				pc = (byte)((byte)Figures.Codes[s[0]] & 0x07); // encoded +1, 
			}
			else
			{
				return err;
			}

			// not out, but test!
			to = Utils.LetterDigitToByte(s[s.Length - 2], s[s.Length - 1]);
			if ((to & 0x88) != 0)
			{
				return ErrorType.Invalid;
			}				// no place on board

			// A target holding one of the mover's own pieces is rejected.
			if (g.Board[to] != 0 && (g.Board[to] >> 4) == g.Player)
			{
				return ErrorType.Invalid;
			}						// place is occupied by player

			// The characters between the piece letter and the target narrow the origin: "Nbd7"
			// gives "b" and allows only file b, and "R1a3" gives "1" and allows only rank 1.
			string restr = s.Substring(1, s.Length - 3);

			bool[] fileAllowed = new bool[] { true, true, true, true, true, true, true, true }; //x
			bool[] rankAllowed = new bool[] { true, true, true, true, true, true, true, true }; //y

			switch (restr.Length)
			{
				case 0:
					break;
				case 1:
					if (Utils.In18(restr[0]))
					{
						for (int o = 0; o < 8; o++)
							rankAllowed[o] = false;

						rankAllowed[restr[0] - '1'] = true;
					}
					else
					{
						if (Utils.InAH(restr[0]))
						{
							for (int o = 0; o < 8; o++)
								fileAllowed[o] = false;
							fileAllowed[Char.ToUpper(restr[0]) - 'A'] = true;
						}
						else
						{
							return ErrorType.Invalid;
						}
					}
					break;
				case 2:
					if (Utils.InAH(restr[0]))
					{
						for (int o = 0; o < 8; o++)
							fileAllowed[o] = false;
						fileAllowed[Char.ToUpper(restr[0]) - 'A'] = true;
						if (Utils.In18(restr[1]))
						{
							for (int o = 0; o < 8; o++)
								rankAllowed[o] = false;
							rankAllowed[restr[1] - '1'] = true;
						}
						else
						{
							return ErrorType.Invalid;
						}
					}
					else
					{
						return ErrorType.Invalid;
					}
					break;
				default:
					return ErrorType.Invalid;
			}

			pc2 = (byte)(pc | (g.Player << 4));		//  +player offset for board

			// Piece slots 0-15 belong to player 0 and 16-31 to player 1; Place gives a slot's
			// square, and a zero Piece entry skips the slot.
			int rl = 0;
			int rh = 16;

			if (g.Player == 1)
			{						// black rl, rh
				rl += 16;
				rh += 16;
			}


			for (int i = rl; i < rh; i++)
			{
				if (g.Piece[i] != 0 && g.Board[g.Place[i]] == pc2)
				{
					from = g.Place[i];
					// for this stage > PseudoMoves;
					int rlx = to - from & 0xff;				// index for PGNSTable, 0..255
					GeneratorConsts.AttackRec at = (GeneratorConsts.AttackRec)GeneratorConsts.AttackTab[rlx];
					if (at != null && fileAllowed[from & 7] && rankAllowed[from >> 4] && at.PieceSet[pc2])
					{
						ch = at.Step;						// pseudo (dir) movement written!
						int j2 = from + ch;				// exclujd begining
						while (j2 != to && g.Board[j2] == 0)// false step
						{
							j2 = j2 + ch;					// writing the first for X intersection
						}
						if (j2 == to)
						{
							// A second origin returns Wait unless the earlier mv has Piece 1, as
							// pawn captures record it; that pawn move is replaced only when s
							// starts with 'B'.
							if (err == ErrorType.Ok)
							{					// a move is already found
								if (mv.Piece != 1)
								{
									return ErrorType.Wait;
								}

								if (s[0] == 'B')
									mv = g.FormMove(pc, (byte)from, (byte)to);
							}
							else
							{
								err = ErrorType.Ok;
								mv = g.FormMove(pc, (byte)from, (byte)to);
							}
						}
					}
				}
			}

			return err;
		}
		#endregion

		#region output
		/// Write string to writer, shifting pos
		/// charsToAdd + pos ~~ LineLen ;
		private void AppendWriter(StreamWriter writer, string str)
		{
			// The break comes before the string, so a line reaches LineLen only when one string
			// alone is that long: with 76 written, "Nf3 " gives 80 and starts a new line.
			if (written + str.Length >= LineLen)
			{
				writer.WriteLine();
				writer.Write(str);
				written = str.Length;
				linesWritten++;
			}
			else
			{
				writer.Write(str);
				written += str.Length;
			}
		}

		public byte[] WritePGNToBuffer(bool leadingLines, bool trailingLines, out long bodyOffset, out int bodyLines)
		{
			// This edits the tags dictionary itself: SetUp and FEN are removed for the initial
			// position and otherwise set from StartEPD.
			if (IsStartInitial())
			{
				if (tags.ContainsKey("SetUp"))
				{
					tags.Remove("SetUp");
				}
				if (tags.ContainsKey("FEN"))
				{
					tags.Remove("FEN");
				}
			}
			else
			{
				tags["SetUp"] = "1";
				tags["FEN"] = StartEPD;
			}

			MemoryStream ms = new MemoryStream();
			StreamWriter writer = new StreamWriter(ms, Encoding.Default);

			if (leadingLines)
			{
				writer.WriteLine();
				writer.WriteLine();
			}

			// Each tag is written as [Key "Value"] in the dictionary's enumeration order, followed
			// by one blank line.
			foreach (KeyValuePair<string, string> kvp in tags)
			{
				string key = kvp.Key;
				string value = kvp.Value;
				writer.WriteLine("[{0} \"{1}\"]", key, value);
			}
			writer.WriteLine();

			writer.Flush();
			// Flush first so the MemoryStream position covers all buffered header text; this is
			// the byte offset of the movetext.
			bodyOffset = ms.Position;

			written = 0;
			// From here the counters describe only the body: the line count starts at 1 and the
			// column at 0.
			linesWritten = 1;
			WriteComments(writer, 0);
			// Comments stored at index 0 come before the first move. Numbering starts at
			// movesOffset + 1, so an offset of 23 opens with "12...".
			LnWritePGN(writer, 1, MaxCounter - 1, movesOffset + 1);
			// The result follows the last move and may wrap like any other string.
			AppendWriter(writer, pgnResult);
			if (trailingLines)
			{
				writer.WriteLine();
				writer.WriteLine();
				linesWritten += 2;
			}
			bodyLines = linesWritten;

			/* flush the writer */
			writer.Flush();
			// ToArray comes after the final Flush so no text is left buffered; Close then disposes
			// the writer and stream.
			byte[] result = ms.ToArray();
			writer.Close();
			return result;
		}

		public byte[] WritePGNToBuffer()
		{
			long bodyOffset;
			int bodyLines;
			return WritePGNToBuffer(false, false, out bodyOffset, out bodyLines);
		}

		/// <summary>
		/// looking for the closing bracket of a variation; lvl = 0 is match
		/// </summary>
		/// <param name="start">Start position</param>
		/// <returns>Position of the closing bracket</returns>
		private int FindAccordingBracket(int start)
		{
			// Start must hold SqPc 57344, which raises the level; 61440 lowers it, and the first
			// index where the level returns to 0 is returned. The result is -1 when that never
			// happens up to MaxCounter.
			int level = 0;
			for (int i = start; i <= MaxCounter; i++)
			{
				Move mv = MS[i];
				if (mv.SqPc == (ushort)57344)
					level++;
				else if (mv.SqPc == (ushort)61440)
					level--;
				if (level == 0)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// moveCounter counts plies: odd values print "N." with N = (moveCounter + 1) / 2, so 5
		/// gives "3.". An even value gets "N..." only as the first move of this call. A variation
		/// block found before a move is written in parentheses after that move and its comments, by
		/// a recursive call that starts from the same moveCounter.
		/// </summary>
		public void LnWritePGN(StreamWriter writer, int start, int end, int moveNumber)
		{
			Queue<Point> queue = new Queue<Point>();
			int moveCounter = moveNumber;
			bool notFirstTrailingBlack = true;

			for (int i = start; i <= end; i++)
			{
				Move cur = this.MS[i];
				int jmp;
				Point p;
				ushort sqpc = cur.SqPc;
				// The whole block up to its matching close is skipped; the loop's i++ resumes
				// after it.
				if (sqpc == (ushort)57344)
				{
					jmp = FindAccordingBracket(i);
					queue.Enqueue(new Point(i, jmp));
					i = jmp;
				}
				else
				{
					if (moveCounter % 2 == 1)
					{
						AppendWriter(writer, String.Format("{0}.", (moveCounter + 1) / 2));
					}
					else
					{
						if (notFirstTrailingBlack)
						{
							AppendWriter(writer, String.Format("{0}...", (moveCounter + 1) / 2));
						}

					}
					// Cleared after the first move, so later black moves in this line carry no
					// number.
					notFirstTrailingBlack = false;

					AppendWriter(writer, cur.AsString + " ");

					WriteComments(writer, i);

					while (queue.Count > 0)
					{
						p = queue.Dequeue();
						AppendWriter(writer, "( ");
						LnWritePGN(writer, p.X + 1, p.Y - 1, moveCounter);
						AppendWriter(writer, ") ");
					}

					moveCounter++;
				}
			}
		}

		private void WriteComments(StreamWriter writer, int counter)
		{
			// Each text comment gets its own braces; type 4 is plain, and other types get a "%NN"
			// prefix padded to two digits, so type 5 writes "{%05", which the reader parses back
			// to type 5.
			int count = this.AntGetCommentCount(counter);
			for (int j = 0; j < count; j++)
			{
				int type = this.AntGetType(counter, j);
				if (type == 4)
					AppendWriter(writer, "{");
				else
					AppendWriter(writer, "{%" + (type < 10 ? "0" : "") + type.ToString());
				string str = this.AntGetComment(counter, j);

				// Words go out one at a time so a line can wrap between words but never inside
				// one.
				string[] strs = str.Split(' ');
				for (int k = 0; k < strs.Length; k++)
				{
					AppendWriter(writer, strs[k]);
					if (k < strs.Length - 1)
					{
						AppendWriter(writer, " ");
					}
				}

				AppendWriter(writer, "} ");
			}

			// All embedded commands of a move share one pair of braces, each written as "[%name
			// p1,p2]", the form embRegEx matches on reading.
			int embCount = AntGetEmbeddedCommandsCount(counter);
			if (embCount > 0)
			{

				AppendWriter(writer, "{");
				for (int i = 0; i < embCount; i++)
				{
					EmbeddedCommand emb = AntGetEmbeddedCommand(counter, i);
					StringBuilder sb = new StringBuilder();
					sb.Append("[%" + emb.Name + " ");
					for (int j = 0; j < emb.ParamCount; j++)
					{
						sb.Append(emb.GetParam(j));
						if (j < emb.ParamCount - 1)
						{
							sb.Append(",");
						}
					}
					sb.Append("]");
					AppendWriter(writer, sb.ToString());
				}

				AppendWriter(writer, "} ");

			}
		}

		#endregion

	}
}
