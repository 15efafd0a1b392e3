using System;

namespace Rendario.Chess.Gamer
{
	/// <summary>
	/// Compact chess move: target square with flags, source square with notation flags,
	/// and piece with capture/check/mate flags.
	/// </summary>
	public struct Move
	{
		/// <summary>
		/// Target square (0x88 layout) with the promotion and null-move flags.
		/// </summary>
		public ushort SqPc;

		/// <summary>
		/// Source square (0x88 layout) with the short notation flags.
		/// </summary>
		public byte OldSq;

		/// <summary>
		/// Piece code with capture, check/mate and validity flags.
		/// </summary>
		public byte EPiece;

		/// <summary>
		/// Empty move.
		/// </summary>
		public static Move NullMove
		{
			// 0x80 sets the Null flag.
			get	{ return new Move(0x80, 0x00, 0x01);	}
		}

		/// <summary>
		/// Creates a move from its packed fields.
		/// </summary>
		public Move(ushort SqPc, byte OldSq, byte EPiece)
		{
			this.SqPc  = SqPc;
			this.OldSq = OldSq;
			this.EPiece= EPiece;
		}

		/// <summary>
		/// Compares source square, target square and piece of two moves.
		/// </summary>
		public bool IsEqual(Move mv)
		{
			// Flags are ignored; only squares and piece code decide equality.
			return	(OldPos == mv.OldPos) &&
				(NewPos == mv.NewPos) &&
				(Piece  == mv.Piece);
		}

		/// <summary>
		/// Source square.
		/// </summary>
		public byte OldPos
		{
			// Masking with 0x77 keeps rank bits 4-6 and file bits 0-2 and drops the Letter (0x08)
			// and Digit (0x80) notation flags.
			get { return (byte)(OldSq & 0x77); }
		}

		/// <summary>
		/// Source file.
		/// </summary>
		public byte OldFile
		{
			get { return (byte)(OldSq & 0x07); }
		}

		/// <summary>
		/// Source rank.
		/// </summary>
		public byte OldRank
		{
			get { return (byte)((OldSq >> 4) & 0x07); }
		}

		/// <summary>
		/// Target square.
		/// </summary>
		public byte NewPos
		{
			// Drops bit 3 (Promote) and bit 7 (Null), which share SqPc with the square.
			get { return (byte)(SqPc & 0x77); }
		}

		/// <summary>
		/// Target file.
		/// </summary>
		public byte NewFile
		{
			get { return (byte)(SqPc & 0x07); }
		}

		/// <summary>
		/// Target rank.
		/// </summary>
		public byte NewRank
		{
			get { return (byte)((SqPc >> 4) & 0x07); }
		}

		/// <summary>
		/// Piece code.
		/// </summary>
		public byte Piece
		{
			get { return (byte)((EPiece) & 0x07); }
		}

		/// <summary>
		/// Moving piece; a pawn when the move is a promotion.
		/// </summary>
		public byte FPiece
		{
			// A promotion stores the promoted piece in EPiece, so the moving piece is reported as
			// code 1.
			get { if((SqPc & Masks.Promote) != 0) return 1; else return (byte)(EPiece & 0x07);}
		}

		/// <summary>
		/// A piece is captured.
		/// </summary>
		public bool FCaptured
		{
			get { return (EPiece & Masks.Capture) != 0;}
		}

		/// <summary>
		/// 1 for short castling, -1 for long castling, 0 otherwise.
		/// </summary>
		public short FCastling
		{
			get
			{
				int move = 0;
				// A king step of exactly two files on one rank is castling, e.g. e1 to g1 gives
				// 0x06 - 0x04 = 2.
				if( (EPiece & 0x07) == Figures.King) move = (SqPc & 0x77) - (OldSq & 0x77);
				if( move == 2) return 1;
				if( move ==-2) return -1;
				return 0;
			}
		}

		/// <summary>
		/// The move is a promotion.
		/// </summary>
		public bool FPromotion
		{
			get { return (SqPc & Masks.Promote) != 0; }
		}

		/// <summary>
		/// En passant capture check.
		/// </summary>
		/// <param name="sq">En passant square.</param>
		public bool EnPassant(byte sq)
		{
			// Zero means no en passant square; a1 can never be one.
			if (sq==0) return false;
			return (Piece == Figures.Pawn) && (NewPos == sq);
		}

		/// <summary>
		/// The move gives mate.
		/// </summary>
		public bool FMate
		{
			// Bits 4-5 hold one state: 3 mate, 2 check, 1 stalemate, 0 none.
			get { return ((EPiece & Masks.Mate)>>4) == 3; }
		}

		/// <summary>
		/// The move gives check.
		/// </summary>
		public bool FCheck
		{
			get { return ((EPiece & Masks.Mate)>>4) == 2; }
		}

		/// <summary>
		/// The move gives stalemate.
		/// </summary>
		public bool FStaleMate
		{
			get { return ((EPiece & Masks.Mate)>>4) == 1; }
		}

		/// <summary>
		/// Short notation needs the source rank.
		/// </summary>
		public bool FShortAddDigit
		{
			get { return (OldSq & Masks.Digit) != 0; }
		}

		/// <summary>
		/// Short notation needs the source file.
		/// </summary>
		public bool FShortAddLetter
		{
			get { return (OldSq & Masks.Letter) != 0; }
		}

		/// <summary>
		/// Source file letter.
		/// </summary>
		public char FromLet
		{
			get { return (char) ('a' + (OldSq & 0x07)); }
		}

		/// <summary>
		/// Source rank digit.
		/// </summary>
		public char FromDig
		{
			get { return (char) ('1' + ((OldSq >> 4) & 0x07)); }
		}

		/// <summary>
		/// Target file letter.
		/// </summary>
		public char ToLet
		{
			get { return (char) ('a' + (SqPc & 0x07)); }
		}

		/// <summary>
		/// Target rank digit.
		/// </summary>
		public char ToDig
		{
			get { return (char) ('1' + ((SqPc >> 4) & 0x07)); }
		}

		/// <summary>
		/// Short notation flags are valid.
		/// </summary>
		public bool IsNotaValid
		{
			// Bit 7 of EPiece (Masks.Valid); when clear, AsString writes both source file and
			// rank.
			get { return EPiece>>7 == 1;}
		}

		/// <summary>
		/// Empty move.
		/// </summary>
		public bool IsNull
		{
			get { return (SqPc & Masks.Null) != 0; }
		}

		/// <summary>
		/// Variation start marker.
		/// </summary>
		public bool IsOpen
		{
			// Compares the whole field, so a marker matches only when no square or flag bits are
			// set.
			get { return SqPc == Masks.Open;}
		}

		/// <summary>
		/// Variation end marker.
		/// </summary>
		public bool IsClose
		{
			get { return SqPc == Masks.Close;}
		}

		/// <summary>
		/// Move in short algebraic notation.
		/// </summary>
		public string AsString
		{
			get
			{
				string [] FigSym = FigureSymbols.Split(' ');
				System.Text.StringBuilder sw = new System.Text.StringBuilder();
				// A null move carries no squares, so it returns before any square is formatted.
				if (IsNull) return NullMoveSymbol;
				int i_p = FPiece;
				if(FCastling != 0)	{
					if(FCastling == 1) sw.Append("O-O");
					else sw.Append("O-O-O");
				}
				else if(i_p==Figures.Pawn) {
					if(!FCaptured) {
						sw.Append(ToLet);sw.Append(ToDig);
					} else {
						// A pawn capture is named by its source file, e.g. exd5.
						sw.Append(FromLet);sw.Append('x');
						sw.Append(ToLet);sw.Append(ToDig);
					}
					// Symbols are indexed by Piece-1, so codes 1-6 map to "P N B R Q K" and code 0
					// appends nothing.
					if( FPromotion && Piece > 0 ) sw.Append( FigSym[Piece-1] );
				} else {
					if(Piece>0) sw.Append( FigSym[Piece-1] );
					if( FShortAddLetter || !IsNotaValid) sw.Append(FromLet);
					if( FShortAddDigit  || !IsNotaValid) sw.Append(FromDig );
					if(FCaptured) sw.Append('x');
					sw.Append(ToLet);sw.Append(ToDig);
				}
				// Mate takes precedence, so a mating move gets '#' only, never '+'.
				if(FMate) sw.Append('#');
				else if(FCheck) sw.Append('+');
				return sw.ToString();
			}
		}

		/// <summary>
		/// Move as source and target squares.
		/// </summary>
		public string FullString
		{
			get
			{
				string	s  = FromLet.ToString() + FromDig.ToString() + ToLet.ToString() + ToDig.ToString();
				// Figures.Symbols is indexed by Piece directly, unlike FigSym in AsString.
				if (FPromotion) s += "=" + (char)Figures.Symbols[Piece];
				return s;
			}
		}

		/// <summary>
		/// Move as source and target squares, lower-case promotion piece.
		/// </summary>
		public string LongString
		{
			get
			{
				string	s  = FromLet.ToString() + FromDig.ToString() + ToLet.ToString() + ToDig.ToString();
				if (FPromotion) s += "=" + char.ToLower((char)Figures.Symbols[Piece]);
				return s;
			}
		}

		/// <summary>
		/// Move as source and target squares with the promotion piece appended.
		/// </summary>
		public string AsFlashString
		{
			get
			{
				string	s  = FromLet.ToString() + FromDig.ToString() + ToLet.ToString() + ToDig.ToString();
				if (FPromotion) s += char.ToLower((char)Figures.Symbols[Piece]);
				return s;
			}
		}

		/// <summary>
		/// Creates a move from the engine's integer move and piece code.
		/// </summary>
		public static Move FromDelfi(int mv, byte delfiPiece)
		{
			// The engine packs the source square into bits 6-11 and the target into bits 0-5, each
			// as rank*8+file (0-63). Bits 16-18 carry the promotion piece.
			byte from = (byte) ((mv>>6) & 0x3F);
			byte to = (byte) (mv & 0x3F);

			// Converts to 0x88 by moving the rank up four bits, e.g. index 12 (rank 1, file 4)
			// becomes 0x14.
			ushort sq = (ushort) (((to>>3 & 0x7)<<4) + (to & 0x7));
			byte   os = (byte) (((from>>3 & 0x7)<<4)+(from & 0x7));

			byte pc = 0;

			// Each pair of engine codes maps to one piece code; any other code leaves the piece at
			// 0.
			switch(delfiPiece) {
				case 10:
				case 18:
					pc = Figures.King; break;
				case 43:
				case 83:
					pc = Figures.Pawn; break;
				case 12:
				case 20:
					pc = Figures.Knight; break;
				case 13:
				case 21:
					pc = Figures.Bishop; break;
				case 14:
				case 22:
					pc = Figures.Rook; break;
				case 15:
				case 23:
					pc = Figures.Queen; break;
				default: break;
			}

			if ((mv & 0x70000) != 0)
			{
				// Sets Masks.Promote in the target field, so Piece then holds the promoted piece
				// rather than the pawn.
				sq |= 0x08;

				switch ((mv >> 16) & 0x07)
				{
					case 4: pc = Figures.Knight; break;
					case 5: pc = Figures.Bishop; break;
					case 6: pc = Figures.Rook; break;
					case 7: pc = Figures.Queen; break;
				}
			}

			return new Move(
				sq,
				os,
				pc
				);
		}

		public int ToDelfi()
		{
			// Inverse of FromDelfi, e.g. e2-e4 gives ((1*8+4)<<6)+(3*8+4) = 796.
			int mv = (((this.OldRank << 3)+this.OldFile) << 6) + ((this.NewRank << 3)+this.NewFile);

			if (this.FPromotion)
			{
				// Only knight, bishop, rook and queen add promotion bits; any other piece code
				// leaves the move without them.
				switch (this.Piece)
				{
					case Figures.Knight: mv += 0x40000; break;
					case Figures.Bishop: mv += 0x50000; break;
					case Figures.Rook: mv += 0x60000; break;
					case Figures.Queen: mv += 0x70000; break;
				}
			}

			return mv;
		}

		/// <summary>
		/// Piece symbols.
		/// </summary>
		static public string FigureSymbols = "P N B R Q K";

		/// <summary>
		/// Empty move symbol.
		/// </summary>
		static public string NullMoveSymbol = "[...]";
	}

	/// <summary>
	/// Annotation types.
	/// </summary>
	public struct AntTypes
	{
		public const byte Short				= 2;
		public const byte ShortBefore		= 3;
		public const byte Long				= 4;
		public const byte LongBefore		= 5;
		public const byte Markers			= 14;
		public const byte MarkersBefore		= 15;
		public const byte Tutor				= 16;
		public const byte TutorBefore	    = 17;
	}

	/// <summary>
	/// Square color.
	/// </summary>
	public struct CellColor
	{
		public const byte White             		= 0;
		public const byte Black                     = 1;
	}

	/// <summary>
	/// EPD entry reading delegate.
	/// </summary>
	/// <param name="e">EPD entry. Can be empty if EndOfFile</param>
	public delegate void EPDEntryReader(EPDEntry e);

	/// <summary>
	/// EPD parsing error.
	/// </summary>
	public enum ErrorType
	{
		/// <summary>
		/// Input is OK. No error was occured during parsing
		/// </summary>
		Ok, 
		/// <summary>
		/// Input is bad. Parser has no tags that match the tag operand
		/// </summary>
		Invalid, 
		/// <summary>
		/// Syntax in the input is corrupted
		/// </summary>
		Syntax,
		/// <summary>
		/// Input is OK, but no operation is possible right now<br>
		/// i.e. use in Winboard protocol parsing</br>
		/// </summary>
		Wait,
		/// <summary>
		/// All EPD has been read
		/// </summary>
		EOF,
		/// <summary>
		/// Tag exceeds parser buffer tag count
		/// </summary>
		Tag
	}

	public struct Masks
	{
		public const int		Promote				= 0x0008;
		public const int		Null				= 0x0080;
		public const int		Open				= 0xE000;
		public const int		Close				= 0xF000;
		public const byte		Capture				= 0x40;
		public const byte		Mate				= 0x30;
		/// <summary>
		/// Valid applies to EPiece and Digit to OldSq, so sharing 0x80 causes no clash.
		/// </summary>
		public const byte		Valid				= 0x80;
		public const byte		Digit				= 0x80;
		public const byte		Letter				= 0x08;
	}

	/// <summary>
	/// Player's color.
	/// </summary>
	public struct PlayerColor
	{
		/// <summary>
		/// White.
		/// </summary>
		public const byte White             		= 0;
		/// <summary>
		/// Black.
		/// </summary>
		public const byte Black                     = 1;
	}

	/// <summary>
	/// Position result code
	/// </summary>
	public enum PositionResult
	{
		/// <summary>
		/// The game is in progress
		/// </summary>
		InProgress = 0,
		/// <summary>
		/// White is checkmated
		/// </summary>
		WhiteMated = 1,
		/// <summary>
		/// Black is checkmated
		/// </summary>
		BlackMated = 2,
		/// <summary>
		/// One of players is stalemated
		/// </summary>
		StaleMate = 3
	}
}
