/*
 * Keeps a chess position on a 0x88 board plus two parallel 32-slot lists, piece (codes) and place
 * (squares), and plays moves on it. Each real square of board holds a piece code, black codes
 * carrying 0x10, and the cell eight to its right holds that piece's slot; ToBoard rebuilds board
 * from the lists. LoadFEN and FastBoard2Pieces fill the lists before calling ToBoard, and
 * CopyToStartArrays records the start position that SetStartPosition restores. MakeMove and
 * MakeDMove update board, lists and the en passant square together, while FormMove,
 * FormSourceFlags and NFlags build and flag Move values.
 */
using System;
using System.Text;

namespace Rendario.Chess.Gamer
{
	public class Generator : GeneratorConsts
	{
		/// <summary>
		/// player is 0 or 1. enPassant is the square a pawn just skipped over, or 0 for none, which
		/// works because a1 is never such a square.
		/// </summary>
		protected byte player, enPassant;
		public byte Player { get { return player; } }
		protected int movesOffset;

		protected byte startPlayer;
		private byte startEnPassant;

		/// <summary>
		/// Square index is 16*rank+file; cells with a 0x88 bit set are off the board, and
		/// board[sq+8] holds the slot of the piece on sq.
		/// </summary>
		protected byte[] board = new byte[128];
		public byte[] Board { get { return board; } }

		public byte EnPassant { get { return enPassant; } }

		/// <summary>
		/// Slots 0-15 are white and 16-31 black, each half laid out as initialPiece shows; an empty
		/// slot has piece 0, and place holds the square, or 0x88 when the slot has no piece on the
		/// board.
		/// </summary>
		protected byte[] piece = new byte[32];
		public byte[] Piece { get { return piece; } }

		protected byte[] place = new byte[32];
		public byte[] Place { get { return place; } }

		private byte[] startPiece = new byte[32], startPlace = new byte[32];

		private string startEPD;

		public string EPD
		{
			get { return ConstructEPD(); }
		}

		public string StartEPD
		{
			get { return startEPD; }
		}

		// создание
		public Generator()
		{
			Init();
		}

		//копирующий конструктор
		public Generator(Generator from)
		{
			for (int i = 0; i < 128; i++)
				board[i] = from.board[i];
			for (int i = 0; i < 32; i++)
			{
				this.piece[i] = from.piece[i];
				this.place[i] = from.place[i];
				this.startPiece[i] = from.startPiece[i];
				this.startPlace[i] = from.startPlace[i];
			}

			this.player = from.player;
			this.enPassant = from.enPassant;
			this.movesOffset = from.movesOffset;
			this.startPlayer = from.startPlayer;
			this.startEnPassant = from.startEnPassant;
			this.startEPD = from.startEPD;
		}

		public virtual void Reset()
		{
			Init();
		}

		private void Init()
		{
			SetInitialPosition();
		}

		private void SetInitialPosition()
		{
			for (int i = 0; i < 32; i++)
			{
				this.piece[i] = initialPiece[i];
				this.place[i] = initialPlace[i];
			}

			this.player = initialPlayer;
			this.enPassant = initialEnPassant;
			this.movesOffset = 0;

			ToBoard();
			CopyToStartArrays();
		}

		public bool IsStartInitial()
		{
			// initialEPD has only the four fields ConstructEPD writes, so the two strings can be
			// compared directly.
			if (this.startEPD != initialEPD) return false;
			if (this.movesOffset != 0) return false;
			return true;
		}

		protected void SetStartPosition()
		{
			for (int i = 0; i < 32; i++)
			{
				this.piece[i] = startPiece[i];
				this.place[i] = startPlace[i];
			}

			this.player = startPlayer;
			this.enPassant = startEnPassant;
			ToBoard();
		}

		protected void CopyToStartArrays()
		{
			for (int i = 0; i < 32; i++)
			{
				this.startPiece[i] = piece[i];
				this.startPlace[i] = place[i];
			}

			this.startEnPassant = this.enPassant;
			this.startPlayer = this.player;
			this.startEPD = this.EPD;
		}

		public void ToBoard()
		{
			// Obstacle markers on real squares survive; every other cell, index cells included, is
			// cleared.
			for (int i = 0; i < 128; i++)
				if ((i & 0x88) == 0)
				{
					if (board[i] != Figures.Obstacle) board[i] = Figures.Empty;
				}
				else board[i] = Figures.Empty;

			// An uncastling white rook belongs in slot 12 only on h1 (0x07) and in slot 13 only on
			// a1 (0); otherwise the two slots swap. For rank "R3K2R" PlaceFigure puts the a1 rook
			// in slot 12 and the h1 rook in 13, 'K' marks slot 13, and this swap moves it to 12.
			if ((piece[13] == Figures.WUncastlingRook && place[13] != 0) ||
				(piece[12] == Figures.WUncastlingRook && place[12] != 0x07))
			{
				byte swap = place[13];
				place[13] = place[12];
				place[12] = swap;
				swap = piece[13];
				piece[13] = piece[12];
				piece[12] = swap;
			}

			// Black uses slot 28 for h8 (0x77) and slot 29 for a8 (0x70).
			if ((piece[29] == Figures.BUncastlingRook && place[29] != 0x70) ||
				(piece[28] == Figures.BUncastlingRook && place[28] != 0x77))
			{
				byte swap = place[29];
				place[29] = place[28];
				place[28] = swap;
				swap = piece[29];
				piece[29] = piece[28];
				piece[28] = swap;
			}

			// Uncastling rooks and true pawns are written to board as plain rooks and pawns, so
			// castling rights are kept only in piece.
			for (int i = 0; i < 32; i++)
			{
				byte temp = piece[i], temp1 = place[i];
				if (temp != Figures.Empty)
					if ((temp1 & 0x88) == 0)
					{
						switch (temp)
						{
							case Figures.WUncastlingRook: temp = Figures.WRook; break;
							case Figures.BUncastlingRook: temp = Figures.BRook; break;
							case Figures.WTruePawn: temp = Figures.WPawn; break;
							case Figures.BTruePawn: temp = Figures.BPawn; break;
						}
						board[temp1] = temp;
						board[temp1 + 8] = (byte)i;
					}
			}
		}

		/*
		 * действия с доской
		 */

		public void PlaceFigure(byte figure, byte cell)
		{
			int i, FirstPcSq, LastPcSq;
			// 0x10 is 16, so i is both the colour bit and the offset to the black half of the
			// lists.
			int fig = figure & 15; // удаляем информацию о цвете
			i = figure & 0x10; // узнаем цвет: +0x10 для чёрных фигур
			FirstPcSq = FirstSquare[fig] + i;
			LastPcSq = LastSquare[fig] + i;
			// A bishop on a black square may use only the first bishop slot; one on a white square
			// only the second.
			if (fig == Figures.Bishop)
			{
				if (Utils.GetCellColor(cell) == PlayerColor.Black) LastPcSq--;
				else FirstPcSq++;
			}

			// The second pass tries the colour's pawn slots, so a piece whose own slots are full,
			// such as a third knight, takes a free pawn slot.
			for (int k = 0; k < 2; k++)
			{
				if (k == 1)
				{
					FirstPcSq = FirstSquare[1] + i;
					LastPcSq = LastSquare[1] + i;
				}
				for (int j = FirstPcSq; j <= LastPcSq; j++)
				{
					if (piece[j] == Figures.Empty)
					{
						piece[j] = figure;
						place[j] = cell;
						return;
					}
				}
			} // throw exception
			throw new Exception("Generator::PlaceFigure : General fault");
		}

		public bool TryToSelect(byte pos)
		{
			byte cell = board[pos], color;
			if (cell == Figures.Empty || cell == Figures.Obstacle) return false;
			if ((cell & 0x10) == 0) color = PlayerColor.White;
			else color = PlayerColor.Black;
			return (player == color); // return selected side
		}

		public bool TryToSelectOpponent(byte pos)
		{
			byte cell = board[pos], color;
			if (cell == Figures.Empty || cell == Figures.Obstacle) return false;
			if ((cell & 0x10) == 0) color = PlayerColor.White;
			else color = PlayerColor.Black;
			return (player != color); // return selected side
		}

		public bool HasFigure(byte pos)
		{
			return (board[pos] != Figures.Empty && board[pos] != Figures.Obstacle);
		}

		public void TurnColor()
		{
			player += 1;
			player &= 0x01;
		}

		/// <summary>
		/// Plays mv in place; the type in the low three bits of EPiece is the piece after the move,
		/// so for a promotion it is the new type.
		/// </summary>
		public void MakeMove(Move mv)
		{
			int Index;
			byte saveEnPassant, q, from, to, Pc, color;

			// The en passant square lives for one move only; the saved value decides below whether
			// a pawn moving onto an empty square captures en passant.
			saveEnPassant = enPassant;
			enPassant = 0;
			if ((mv.SqPc & Masks.Null) != 0) return; // null move

			Pc = (byte)(mv.EPiece & 7);

			from = (byte)(mv.OldSq & 0x77);
			to = (byte)(mv.SqPc & 0x77);

			byte ind;
			byte p, PcTo;

			p = board[from + 8];	// load inverted index
			ind = board[from];		// load piece
			board[from] = board[from + 8] = 0;	// clear previous occupations
			color = (byte)(ind & 16);		// Remember color;
			q = board[to];	// check target square;

			PcTo = board[to + 8];
			board[to + 8] = p;
			board[to] = ind;
			place[p] = to;

			if (q != 0)
			{
				piece[PcTo] = 0; // delete captured piece from piece list
				place[PcTo] = 0x88; // put can promot flag
			}
			else if (Pc == Figures.Pawn)
			{
				if (to == saveEnPassant)
				{ // e.p. capture
					// The captured pawn stands on the mover's rank and the target's file: white e5
					// (0x44) taking on d6 (0x53) removes d5 (0x43).
					Index = from & 0x70;
					Index |= to & 7;
					PcTo = board[Index + 8];
					board[Index] = 0;

					// delete captured piece from piece list
					piece[PcTo] = 0;
					place[PcTo] = 0x88;	// put can promot flag
					return;
				}
				else if (Math.Abs(from - to) == 32)
				{ // double pawn step
					// A double step spans 32. The square is set only when an enemy pawn stands
					// beside the target: e2-e4 gives (0x14+0x34)>>1 = 0x24, e3.
					bool s = false;
					if (from < to)
					{
						if ((to & 7) > 0 && board[to - 1] == Figures.BPawn) s = true;
						else if ((to & 7) < 7 && board[to + 1] == Figures.BPawn) s = true;
					}
					else if ((to & 7) > 0 && board[to - 1] == Figures.WPawn) s = true;
					else if ((to & 7) < 7 && board[to + 1] == Figures.WPawn) s = true;
					if (s) enPassant = (byte)((from + to) >> 1);
				}
				return;
			}

			// places pieces to array PieceList
			if ((ind & 7) == Figures.Pawn)
			{ // if a pawn has reached the baseline, it has promoted
				// A pawn gets here only after a capture or when Pc is not a pawn; it becomes Pc in
				// its own colour, which is the promotion.
				ind = (byte)(Pc + color);
				piece[p] = ind;
				board[to] = ind;
				return;
			}
			if (Pc != Figures.Rook && Pc != Figures.King) return;

			// A rook that moves is written as a plain rook and so loses its castling right.
			if (Pc == Figures.Rook)	piece[p] = (byte)(Figures.WRook + color);
			else
			{ // короткая рокировка white 0-0
				ind = (byte)(Figures.WRook + color);

				Pc = (byte)(from & 0x70);
				// A two-file king move castles, moving the corner rook beside the king; after any
				// king move, rooks left on that rank's corners are rewritten as plain rooks,
				// losing their rights.
				if (Math.Abs(from - to) == 2)
				{
					// Target below origin means the king went toward the a-file, so the rook on Pc
					// moves to Pc+3, the d-file; otherwise the h-file rook goes to the f-file.
					if (to < from)
					{
						Index = board[Pc + 8];

						// Переставляем фигуры
						board[Pc] = 0;
						board[Pc + 8] = 0;

						// Ладья
						piece[Index] = ind;
						place[Index] = (byte)(Pc + 3);

						board[Pc + 3] = ind;
						board[Pc + 3 + 8] = (byte)Index;

						//Не забудем о ладье, если она на месте
						if (board[Pc + 7] == ind)
						{
							q = board[Pc + 7 + 8];
							piece[q] = ind;
						}
					}
					// длинная рокировка white 0-0-0
					else
					{
						Index = board[Pc + 7 + 8];

						// Переставляем фигуры
						board[Pc + 7] = 0;
						board[Pc + 7 + 8] = 0;

						// Ладья
						piece[Index] = ind;
						place[Index] = (byte)(Pc + 5);

						board[Pc + 5] = ind;
						board[Pc + 5 + 8] = (byte)Index;

						// Не забудем о ладье, если она на месте
						if (board[Pc] == ind)
						{
							q = board[Pc + 8];
							piece[q] = ind;
						}
					}
				}
				else
				{
					// Иногда в этом нет необходимости
					// При расстановке фигур
					if (board[Pc] == ind)
					{
						q = board[Pc + 8];
						piece[q] = ind;
					}
					if (board[Pc + 7] == ind)
					{
						q = board[Pc + 7 + 8];
						piece[q] = ind;
					}
				}
			}
		}

		/// <summary>
		/// Plays the move of type Pc from FromSq to ToSq as MakeMove does, and returns it as a Move
		/// with the capture bit in EPiece and the promote bit in SqPc where they apply.
		/// </summary>
		protected Move MakeDMove(byte Pc, byte FromSq, byte ToSq)
		{
			Move m;
			byte Pc1;
			int color, Ind, Ind1;

			int savedEnPassant = enPassant;
			enPassant = 0;
			if (FromSq == 0xFF)
				return NullMove;

			int p;

			p = board[FromSq + 8];	// индекс в массиве фигур
			Pc1 = board[FromSq];		// сама фигура
			// Target in the low byte, slot in the high byte: slot 15 moving to 0x06 gives 0x0F06.
			m.SqPc = (ushort)(ToSq | (p << 8));
			m.OldSq = FromSq;
			m.EPiece = Pc;

			color = Pc1 & 16;

			if (board[ToSq] != 0)
			{ // если есть рубим	
				Ind = board[ToSq + 8];
				piece[Ind] = 0;
				place[Ind] = 0x88; // признак можно превратить
				m.EPiece |= Masks.Capture;
			}
			// e.p. capture
			else if (Pc == Figures.Pawn)
			{
				if (ToSq == savedEnPassant)
				{
					Ind = FromSq & 0x70;
					Ind |= ToSq & 7;
					Ind1 = board[Ind + 8];

					board[Ind] = 0;
					piece[Ind1] = 0;
					place[Ind1] = 0x88;
					m.EPiece = 0x41;
				}
				else if (Math.Abs(FromSq - ToSq) == 32)
				{
					bool s = false;
					if (FromSq < ToSq)
					{
						if ((ToSq & 7) > 0 && board[ToSq - 1] == Figures.BPawn) s = true;
						else if ((ToSq & 7) < 7 && board[ToSq + 1] == Figures.BPawn) s = true;
					}
					else if ((ToSq & 7) > 0 && board[ToSq - 1] == Figures.WPawn) s = true;
					else if ((ToSq & 7) < 7 && board[ToSq + 1] == Figures.WPawn) s = true;
					if (s) enPassant = (byte)((FromSq + ToSq) >> 1);
				}
			}
			// двигаем фигуру
			board[FromSq] = board[FromSq + 8] = 0;
			board[ToSq + 8] = (byte)p;
			place[p] = ToSq;

			// Превращение пешки
			if (Pc != Figures.Pawn && (Pc1 & 7) == Figures.Pawn)
			{
				// A promotion is a move asking for a type other than pawn while the piece moving
				// is a pawn.
				Pc1 = (byte)(Pc + color);
				piece[p] = Pc1;
				board[ToSq] = Pc1;
				m.SqPc |= Masks.Promote;
				return m;
			}

			// расставляем фигуры в массиве PieceLists
			board[ToSq] = Pc1;
			switch (Pc)
			{
				case Figures.Rook: piece[p] = (byte)(Figures.WRook + color); break;
				case Figures.King:
					int rookPiece = Figures.WRook + color;
					int start = ToSq & 0x70;
					// Castling works as in MakeMove, except that the rank is taken from ToSq.
					if (Math.Abs(FromSq - ToSq) == 2)
					{
						if (ToSq < FromSq)
						{
							Ind = board[start + 8]; // индекс ладьи в массиве фигур
							place[Ind] = (byte)(start + 3);
							piece[Ind] = (byte)rookPiece;

							board[start] = 0;
							board[start + 8] = 0;

							board[start + 3] = (byte)rookPiece;
							board[start + 3 + 8] = (byte)Ind;

							if (board[start + 7] == rookPiece)
							{
								Ind1 = board[start + 7 + 8];
								piece[Ind1] = (byte)rookPiece;
							}
						}
						else
						{
							Ind = board[start + 7 + 8]; // Индекс ладьи в массиве фигур
							place[Ind] = (byte)(start + 5);
							piece[Ind] = (byte)rookPiece;

							board[start + 7] = 0;
							board[start + 7 + 8] = 0;

							board[start + 5] = (byte)rookPiece;
							board[start + 5 + 8] = (byte)Ind;

							if (board[start] == rookPiece)
							{
								Ind1 = board[start + 8];
								piece[Ind1] = (byte)rookPiece;
							}
						}
					}
					else
					{
						if (board[start] == rookPiece)
						{
							Ind1 = board[start + 8];
							piece[Ind1] = (byte)rookPiece;
						}
						if (board[start + 7] == rookPiece)
						{
							Ind1 = board[start + 7 + 8];
							piece[Ind1] = (byte)rookPiece;
						}
					}
					break;
			}
			return m;
		}

		/// <summary>
		/// Tells whether a piece of colour OpCol with a type from 1 to MaxPiece attacks Sq; long
		/// pieces are traced along rays, the others checked one step away.
		/// </summary>
		public bool IsSqAttacked(int Sq, byte OpCol, byte MaxPiece)
		{
			int from, step;
			byte pc;

			if (Sq == 0x88) return false;

			pc = (byte)(MaxPiece + (OpCol << 4));
			// атака длинной фигурой

			for (int ind = MaxPiece; ind >= 1; ind--)
			{ // цикл по всем фигурам противника
				if (Figures.IsLong[ind])
				{
					for (int i = FirstAttackStep[ind]; i <= LastAttackStep[ind]; i++)
					{
						step = AttackSteps[i];
						from = Sq + step;
						// A ray stops at the edge, an obstacle or the first piece, since only that
						// piece can attack along it.
						while ((from & 0x88) == 0 && board[from] != Figures.Obstacle)
						{
							if (board[from] == pc) return true;
							if (board[from] != 0) break;
							from += step;
						}
					}
				}
				else
				{ // короткие фигуры
					for (int i = FirstAttackStep[ind]; i <= LastAttackStep[ind]; i++)
					{
						// Pawn steps point forward for the attacker, so a white pawn attacking e4
						// (0x34) stands on 0x34-17 = 0x23, d3. The other short pieces have steps
						// in plus/minus pairs, so the sign does not matter for them.
						if (OpCol == 0) from = Sq - AttackSteps[i];
						else from = Sq + AttackSteps[i];
						if ((from & 0x88) == 0 && board[from] == pc) return true;
					}
				}
				pc -= 1;
			}
			return false;
		}

		public void FormPromCapFlags(ref Move mv)
		{
			if ((board[mv.OldPos] & 7) == Figures.Pawn)
			{
				if (mv.NewPos >> 4 == 0 || mv.NewPos >> 4 == 0x07)
					mv.SqPc |= Masks.Promote;
			}
			// Diagonal pawn steps differ by 15 or 17, which is odd, and straight ones by 16 or 32,
			// which is even, so an odd difference flags an en passant capture onto an empty
			// square.
			if (board[mv.NewPos] != Figures.Empty ||
				((mv.EPiece & 7) == Figures.Pawn && ((mv.OldPos - mv.NewPos) & 1) == 1))
			{
				// рубка или e.p. capture
				mv.EPiece |= Masks.Capture;
			}
		}

		/// <summary>
		/// Builds a Move without playing it; the slot comes from the origin's index cell.
		/// </summary>
		public Move FormMove(byte pc, byte from, byte to)
		{
			if (from == 0xFF) return NullMove;
			Move m;
			m.SqPc = (ushort)(to + (board[from + 8] << 8));
			m.OldSq = from;
			m.EPiece = pc;

			FormPromCapFlags(ref m);
			return m;
		}

		public Move FlashStringToMove(string str)
		{
			byte from = Utils.LetterDigitToByte(str[0], str[1]);
			byte to = Utils.LetterDigitToByte(str[2], str[3]);
			Move m = SquaresToMove(from, to);
			// A fifth character picks the promotion type; the low three bits are cleared first, so
			// 'o', 'p' and other letters leave type 0.
			if (str.Length == 5)
			{
				m.EPiece = (byte)(m.EPiece & 0xF8);
				switch (Char.ToLower(str[4]))
				{
					case 'o':
					case 'p':
						break;
					case 'n': m.EPiece = (byte)(m.EPiece | Figures.Knight); break;
					case 'b': m.EPiece = (byte)(m.EPiece | Figures.Bishop); break;
					case 'r': m.EPiece = (byte)(m.EPiece | Figures.Rook); break;
					case 'q':
						m.EPiece = (byte)(m.EPiece | Figures.Queen); break;
				}
			}
			return m;
		}

		public Move SquaresToMove(byte from, byte to)
		{
			byte pc = piece[board[from + 8]];
			if (pc == Figures.WUncastlingRook || pc == Figures.BUncastlingRook) pc -= 3;
			return FormMove((byte)(pc & 7), from, to);
		}

		/// <summary>
		/// Adds notation flags and always marks mv valid: pieces get file or rank bits from NFlags,
		/// and a pawn capture gets the rank bit when another pawn on its file could capture the
		/// same way.
		/// </summary>
		public void FormSourceFlags(ref Move mv)
		{
			int j;
			int from = mv.OldSq & 0x77;
			int to = mv.SqPc & 0x77;
			byte pc = board[from];

			if ((mv.SqPc & Masks.Null) != 0)
			{ // null move
				mv.EPiece |= Masks.Valid;
				return;
			}

			if ((pc & 7) != Figures.Pawn)
			{ // Если фигура не пешка
				mv.OldSq |= (byte)(NFlags(mv));
				mv.EPiece |= Masks.Valid;
				return;
			}

			// A difference divisible by 16, such as 16, 32 or -16, keeps the file, so this is a
			// straight push needing no flag.
			int del = to - from;
			// Если иксы пешки не совпадают, значит снова рубка пешкой

			if ((del & 15) == 0)
			{
				mv.EPiece |= Masks.Valid;
				return;
			}

			// Обычные фигуры не приводят к двуозначности при рубке

			// Теперь пешки

			j = 16;
			// The scan covers the origin's file from rank 2 to rank 7, upward from 16 for white
			// and downward from 96 for black.
			if (player == PlayerColor.Black) j += 5 << 4;
			j += (from & 7);

			for (int i = 1; i <= 6; i++)
			{
				if (j != from && board[j] == pc)
				{
					to = (byte)(j + del);
					// Если это пешка и ее хотят рубить другой пешкой
					if (to == enPassant || board[to] != 0)
					{
						mv.OldSq |= Masks.Digit;
						break;
					}
				}
				if (player == PlayerColor.White) j += 16;
				else j -= 16;
			}
			mv.EPiece |= Masks.Valid;
		}

		/// <summary>
		/// Finds other own pieces of the mover's type that reach the same target, setting Digit
		/// when one shares the mover's file and Letter otherwise. Rooks on a1 and h1 both reaching
		/// d1 set Letter; rooks on a1 and a5 both reaching a3 set Digit.
		/// </summary>
		protected int NFlags(Move mv)
		{
			int i, x;
			byte pieceTo, attacker, pc;
			int step;
			pieceTo = mv.NewPos;
			x = mv.OldPos;
			pc = (byte)(mv.Piece | (player << 4));

			int s1 = 0;
			int s2 = 15;
			int flag = 0;

			if (player == PlayerColor.Black)
			{
				s1 += 16;
				s2 += 16;
			}

			for (int k = s1; k <= s2; k++)
			{
				if (piece[k] != 0)
				{
					attacker = place[k];
					// Values below 128 skip removed pieces, whose place is 0x88.
					if (attacker < 128 && board[attacker] == pc && attacker != x)
					{
						// The byte difference keys AttackTab; no entry, or no bit for pc, means
						// this piece cannot reach the target by line or jump.
						int ind = (pieceTo - attacker) & 0xFF;
						var ar = (AttackRec)AttackTab[ind];
						if (ar != null && ar.PieceSet[pc])
						{
							step = ar.Step;
							i = (byte)(attacker + step);
							while (i != pieceTo && board[i] == 0) i += step;
							if (i == pieceTo)
								if ((x & 7) == (attacker & 7)) flag |= Masks.Digit;
								else flag |= Masks.Letter;
						}
					}
				}
			}
			return flag;
		}

		protected bool IsEnemyFigure(byte cell)
		{
			if (board[cell] == Figures.Empty || board[cell] == Figures.Obstacle) return false;
			if (this.player == PlayerColor.White) return (board[cell] & 16) == 16;
			else return (board[cell] & 16) == 0;
		}

		protected byte EnemyFigure(byte figure)
		{
			if (this.player == PlayerColor.White) return (byte)(figure + 16);
			else return figure;
		}

		// Load string in Forsyth-Eidwards notation into piece and place arrays

		public int LoadFEN(string str)
		{
			return LoadFEN(str, 1);
		}

		/// <summary>
		/// Expects placement, side, castling and en passant fields separated by single spaces, with
		/// a space after the castling field, and returns the index where the en passant field ends.
		/// </summary>
		public int LoadFEN(string str, int moveNumber)
		{

			int x = 0, y = 7, i = 0;

			// After Reset, every slot is emptied to 0 at 0x88, so PlaceFigure fills the lists from
			// nothing.
			Reset();

			// clear arrays
			for (i = 0; i < 32; i++)
			{
				piece[i] = 0;
				place[i] = 0x88;
			}

			// first part of epd string
			for (i = 0; i < str.Length; i++)
			{
				char ch = str[i];
				if (ch >= '1' && ch <= '8')
				{
					int j = ch - '0';
					x += j;
				}
				else if (ch == '/')
				{
					x = 0;
					y--;
				}
				else
				{
					PlaceFigure((byte)Figures.Codes[ch], Utils.ColRowToByte(x, y));
					x++;
				}
				// Stops on the last square of rank 1, so i still points at that character; the two
				// steps below skip it and the space.
				if (x == 8 && y == 0) break;
			}

			//Поставить указатель на цвет в FEN
			i += 2;
			if (str[i] == 'w') player = PlayerColor.White;
			else player = PlayerColor.Black; //Установили цвет

			// Move 10 with black to move gives 2*9 + 1 = 19.
			movesOffset = 2 * (moveNumber - 1) + (player & 0x01);

			i += 2;
			int e = str.IndexOf(' ', i); // ищем следующий пробел
			string sr = str.Substring(i, e - i);

			// Теперь разбираем информацию о рокировках
			for (int k = 0; k < sr.Length; k++)
			{
				switch (sr[k])
				{
					// 'K' marks whichever white rook slot holds h1 (0x07), and ToBoard later moves
					// it into slot 12; the other letters work the same for their corners.
					case 'K':
						if (this.place[12] == 0x07) this.piece[12] = Figures.WUncastlingRook;
						else if (this.place[13] == 0x07) this.piece[13] = Figures.WUncastlingRook;
						break;
					case 'Q':
						if (this.place[12] == 0) this.piece[12] = Figures.WUncastlingRook;
						else if (this.place[13] == 0) this.piece[13] = Figures.WUncastlingRook;
						break;
					case 'k':
						if (this.place[28] == 0x77) this.piece[28] = Figures.BUncastlingRook;
						else if (this.place[29] == 0x77) this.piece[29] = Figures.BUncastlingRook;
						break;
					case 'q':
						if (this.place[28] == 0x70) this.piece[28] = Figures.BUncastlingRook;
						else if (this.place[29] == 0x70) this.piece[29] = Figures.BUncastlingRook;
						break;
				}
			}

			i += e - i + 1;
			e = str.IndexOf(' ', i);
			if (e < 0)
				e = str.Length;

			// A "-" field gives 0, meaning no square.
			string en = str.Substring(i, e - i);

			// Теперь разбираем информацию о е.р.
			if (en != "-")
				enPassant = Utils.LetterDigitToByte(en[0], en[1]);
			else
				enPassant = 0;

			ToBoard();
			CopyToStartArrays();
			return e;
		}

		/// <summary>
		/// Rebuilds the lists from the codes on board, then grants castling rights from castlings:
		/// bit 1 for K, 2 for Q, 4 for k, 8 for q.
		/// </summary>
		protected void FastBoard2Pieces(byte castlings)
		{
			// clear piece and place arrays
			for (int i = 0; i < 32; i++)
			{
				this.piece[i] = 0;
				this.place[i] = 0x88;
			}

			for (int i = 0; i <= 0x77; i++)
			{
				if ((i & 0x88) == 0)
				{
					byte temp = board[i];
					if (temp != 0) PlaceFigure(temp, (byte)i);
				}
			}

			// the rook on its square, whichever slot the scan gave it; ToBoard puts the slots right
			if ((castlings & 1) != 0) this.piece[this.place[12] == 0x07 ? 12 : 13] = Figures.WUncastlingRook;  //Разрешаем K
			if ((castlings & 2) != 0) this.piece[this.place[12] == 0x00 ? 12 : 13] = Figures.WUncastlingRook;  //Разрешаем Q
			if ((castlings & 4) != 0) this.piece[this.place[28] == 0x77 ? 28 : 29] = Figures.BUncastlingRook;  //Разрешаем k
			if ((castlings & 8) != 0) this.piece[this.place[28] == 0x70 ? 28 : 29] = Figures.BUncastlingRook;  //Разрешаем q

			ToBoard();
		}

		/// <summary>
		/// Writes placement, side, castling and en passant as EPD, without move counters.
		/// </summary>
		private string ConstructEPD()
		{
			ToBoard();
			var builder = new StringBuilder();
			// make start of string FEN
			int i, j, k;
			byte cell;

			for (i = 7; i >= 0; i--)
			{
				j = 0;
				for (k = 0; k < 8; k++)
				{
					// 16*i + k is file k of rank i; runs of empty squares are counted in j and
					// written as one digit.
					cell = board[16*i + k];
					if (cell > 0)
					{
						if (j > 0) builder.Append(j.ToString());
						j = 0;
						char symbol = (char)Figures.Symbols[cell];
						if ((cell & 16) != 0) symbol = Char.ToLower(symbol);
						builder.Append(symbol);
					}
					else j++;
				}
				if (j > 0) builder.Append(j.ToString());
				if (i > 0) builder.Append('/');
			}

			builder.Append(' ');
			builder.Append(this.player == PlayerColor.White ? 'w' : 'b');
			builder.Append(' ');

			// board[0x08] is the index cell of a1, so this reads the slot of the piece on a1;
			// 0x0F, 0x78 and 0x7F do the same for h1, a8 and h8.
			bool QW = (this.piece[board[0x08]] == Figures.WUncastlingRook);
			bool KW = (this.piece[board[0x0F]] == Figures.WUncastlingRook);
			bool QB = (this.piece[board[0x78]] == Figures.BUncastlingRook);
			bool KB = (this.piece[board[0x7F]] == Figures.BUncastlingRook);

			if (QW || KW || QB || KB)
			{
				if (KW) builder.Append('K');
				if (QW) builder.Append('Q');
				if (KB) builder.Append('k');
				if (QB) builder.Append('q');
			}
			else builder.Append('-');

			builder.Append(' ');
			if (this.enPassant > 0) builder.Append(Utils.ByteToString(this.enPassant));
			else builder.Append('-');

			return builder.ToString();
		}
	}
}
