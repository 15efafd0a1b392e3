/*
 * Generates legal moves on a 0x88 board inherited from Generator, where board[cell] holds a figure
 * value and board[cell+8] holds that figure's index into the parallel piece and place arrays, with
 * slot 15 (plus 16 for black) checked as the king. GenerateMoves dispatches by figure type to the
 * Gen methods, which hand each candidate target to AddMove; AddMove plays it with MakeRMove, keeps
 * it only if IsSqAttacked finds the mover's king safe, and reverts it with UndoRMove. IsAnyMove,
 * TestForMates and the mate-flag methods build on that list, while HasMaterialToMate only counts
 * material. Every method reads the shared player field as the side to move.
 */
using System;
using System.Collections;

namespace Rendario.Chess.Gamer
{
	public class Rules: Generator
	{
		/// <summary>
		/// Collects target cells for the GenerateMoves call in progress; each call replaces it, so
		/// the returned array is the only lasting result.
		/// </summary>
		private ArrayList moveCells;
		/// <summary>
		/// Undo record written by MakeRMove and read by UndoRMove; AddMove saves and restores it
		/// around each trial move.
		/// </summary>
		private RMove lastMove;

		/// <summary>
		/// Index and cell of the figure captured by the latest MakeRMove, which UndoRMove needs to
		/// put it back.
		/// </summary>
		byte targetIndex;
		byte targetCell;
		/// <summary>
		/// Piece indices whose value MakeRMove lowered by 3 to drop castling rights, or -1;
		/// UndoRMove adds 3 back to each positive one.
		/// </summary>
		int uncastling1, uncastling2;

		/// <summary>
		/// Set when the captured figure's piece value was 7 or 23, so UndoRMove adds 3 after
		/// restoring it from the board value.
		/// </summary>
		bool bReturnRook;
		
		/// <summary>
		/// Just constructor, but it generates empty rules.
		/// </summary>
		public Rules(): base() {}
		
		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="from"></param>
		public Rules(Rules from): base(from) {}

		/// <summary>
		/// Generate all possible moves from given cell.
		/// </summary>
		/// <param name="cell">current location of a figure</param>
		/// <returns>array of indexes of cells</returns>
		public byte[] GenerateMoves(byte cell)
		{
			moveCells = new ArrayList();

			// Off-board cells and cells holding 32, which every ray scan also treats as a stop,
			// yield null rather than an empty array.
			if ((cell & 0x88)!=0 || board[cell]==32)
				return null;

			byte figure = board[cell];
			
			if (figure == 0)
				return null;

			byte type = (byte)(figure & 15);

			// Sliding figures share one table-driven ray generator; a type that is neither long
			// nor listed below yields an empty array.
			if (Figures.IsLong[type])
				GenLongFigureMoves(cell, type);
			else switch(type)
			{
				case Figures.Pawn:
					GenPawnMoves(cell);
					break;
				case Figures.Knight:
					GenKnightMoves(cell);
					break;
				case Figures.King:
					GenKingMoves(cell);
					break;
			}
			return (byte[])moveCells.ToArray(typeof(byte));
		}

		/// <summary>
		/// Checks, if the given cell is under attack or not. 
		/// </summary>
		/// <param name="cell"></param>
		/// <returns></returns>
		public bool IsSqAttacked(byte cell)
		{
			if (cell == 0x88)
				return false;

			int dir;
			byte c;
			
			// An enemy pawn attacks the cell from a square this side's own pawn would capture
			// onto, so the offsets use the same forward sign as GenPawnMoves.
			if (player == PlayerColor.White) dir=1;
			else dir=-1;
			for (int i=0; i<GeneratorConsts.PawnAttackDirections.Length; i++)
			{
				byte sqr = (byte)(cell + dir * GeneratorConsts.PawnAttackDirections[i]);
				if ((sqr & 0x88)==0)
				{
					c = board[sqr];
					if (c != 32 && c == EnemyFigure(Figures.Pawn))
						return true;
				}
			}
			for (int i=0; i<GeneratorConsts.KnightDirections.Length; i++)
			{
				byte sqr = (byte)(cell + GeneratorConsts.KnightDirections[i]);
				if ((sqr & 0x88)==0)
				{
					c = board[sqr];
					if (c != 32 && c == EnemyFigure(Figures.Knight))
						return true;
				}
			}
			// On each of the eight rays the first non-empty cell decides: an enemy figure whose
			// direction range contains this ray attacks, anything else blocks.
			for (int i=0; i<8; i++)
			{
				int dir1 = GeneratorConsts.FigureDirections[i];
				byte sqr = cell;
				int cnt=0;
				while (true)
				{
					sqr = (byte)(sqr + dir1);
					cnt++;
					if ((sqr & 0x88)!=0) break;
					
					c = board[sqr];
					if (c == 32) break;

					if (IsEnemyFigure(sqr))
					{
						byte type = (byte)(c & 15);	
						int dirl = GeneratorConsts.DirectionsL[type];
						int dirh = GeneratorConsts.DirectionsH[type];

						// A type with a negative bound has no ray directions, so it only blocks.
						if (dirl<0 || dirh<0) break;
						// A king attacks only from the adjacent cell, so it counts only when cnt
						// is 1.
						if (type == Figures.King && cnt>1) break;

						for (int j=dirl; j<=dirh; j++)
						{
							if (GeneratorConsts.FigureDirections[j]==dir1)
								return true;
						}
						break;
					}
					if (c != 0) break;
				}
			}
			return false;
		}

		/// <summary>
		/// Determine to see, is check or mate? currently.
		/// </summary>
		/// <param name="mv">the last move</param>
		public void FormMateFlags(ref Move mv)
		{
			// Switches to the side that must answer mv so the check and move tests apply to it,
			// and switches back at the end. Check with a reply available sets Check, check without
			// one sets Mate, and no check with no move sets Stalemate.
			player = (byte)(1-player);
			
			bool bMove = IsAnyMove(player);

			if(IsCheck())
			{
				if (bMove) mv.EPiece |= (byte)RMoveMate.Check;
				else mv.EPiece |= (byte)RMoveMate.Mate;
			}
			else if(!bMove)
			{
				mv.EPiece |= (byte)RMoveMate.Stalemate;
			}
			player = (byte)(1-player);
		}

		/// <summary>
		/// Determine to see, is check or mate? currently.
		/// </summary>
		/// <param name="mv">the last move</param>
		public void FormPlayerMateFlags(ref Move mv)
		{
			
			// Unlike FormMateFlags, evaluates the side already stored in player without flipping
			// it.
			bool bMove = IsAnyMove(player);

			if(IsPlayerCheck(player))
			{
				if (bMove) mv.EPiece |= (byte)RMoveMate.Check;
				else mv.EPiece |= (byte)RMoveMate.Mate;
			}
			else if(!bMove)
			{
				mv.EPiece |= (byte)RMoveMate.Stalemate;
			}
		}

		/// <summary>
		/// Determine to see is current player check or not?
		/// </summary>
		/// <returns>true if yes, or false</returns>
		public bool IsCheck()
		{
			// If the king slot no longer holds a king type, the side is reported as not in check.
			byte sqr = place[15 + 16 * player];
			byte type = (byte)(piece[15 + 16 * player] & 0x07);
			if (type != Figures.King) return false;
			return IsSqAttacked(sqr);
		}

		/// <summary>
		/// Only the scanned slots depend on color; move generation itself uses the player field, so
		/// the answer is for that side when color equals player, as in each call here.
		/// </summary>
		public bool IsAnyMove(byte color)
		{
			int start = 0;
			int end = 16;
			
			if (color == PlayerColor.Black)
			{
				start += 16;
				end += 16;
			}

			for (int i=start; i<end; i++)
			{
				if (piece[i]!=0)
				{
					byte[] moves = GenerateMoves(place[i]);
					// Stops at the first figure that has any legal move.
					if (moves!=null && moves.Length>0) 
						return true;
				}
			}

			return false;
		}

		public bool IsPlayerCheck(byte pl)
		{
			byte pc = (byte)(15 + 16 * pl);
			
			if ((piece[pc] & 0x07) != Figures.King) return false;

			return IsSqAttacked(place[pc], (byte)(1-pl), Figures.King);
		}

		/// <summary>
		/// Returns whether pl has enough material to mate; with mustForce false it also accepts
		/// combinations that depend on the opponent's remaining figures.
		/// </summary>
		public bool HasMaterialToMate(byte pl, bool mustForce)
		{
			int knightCount=0;
			int bishopCount=0;
			int bc;

			bool WhiteBishop=false;
			bool BlackBishop=false;
			bool BlackPiece=false;
			bool WhitePiece=false;
			bool AnyPiece=false;
			bool PawnOrKnight=false;

			bool WBpawnsOnW=false;
			bool WBpawnsOnB=false;
			
			WBpawnsOnW = false;
			WBpawnsOnB = false;

			for (int i=0; i<32; i++)
			{
				byte type = (byte)(piece[i] & 0x0F);
				if (type == Figures.UncastlingRook) type = Figures.Rook;
				if (type == Figures.Pawn || type == Figures.Rook ||
					type == Figures.Queen)
				{
                    // A slot is pl's when its colour nibble is 0 exactly when pl is white; any own
                    // pawn, rook or queen is enough, so the method returns at once.
                    if ((piece[i] >> 4 == 0) == (pl == PlayerColor.White) )
						return true;
                    else
                    {
                        // Opponent figures only set flags: BlackPiece for any of the five counted
                        // types, WhitePiece for all but a queen, AnyPiece for pawns, knights and
                        // bishops.
                        BlackPiece = true;
                        WhitePiece = WhitePiece || (type != Figures.Queen);
                        AnyPiece = AnyPiece || ((type != Figures.Rook) && (type != Figures.Queen));
                        if (type == Figures.Pawn)
                        {	// colored pawns have colored promote square
                            // For pl white an opponent pawn on an odd cell sets WBpawnsOnW and one
                            // on an even cell WBpawnsOnB; for pl black the mapping swaps.
                            if (place[i] % 2 == 1 == (pl == PlayerColor.Black))
                            {
                                WBpawnsOnB = true;
                            }
                            else
                            {
                                WBpawnsOnW = true;
                            }
                            PawnOrKnight = true;
                        }
                    }
				}
				if (type == Figures.Knight)
				{
				    if ((piece[i] >> 4 == 0) == (pl == PlayerColor.White))
				    {
				        knightCount++;
				    }
				    else
				    {
				        BlackPiece = true;
				        WhitePiece = true;
				        AnyPiece = true;
				        PawnOrKnight = true;
				    }
				}
				else if (type == Figures.Bishop)
				{
					// File plus rank gives square colour parity; for example cell 0x12 gives 2 + 1
					// = 3, odd, which marks an own bishop as WhiteBishop.
					bc = (place[i] & 7) + (place[i] >> 4);
                    if ((piece[i] >> 4 == 0) == (pl == PlayerColor.White))
					{
						bishopCount++;
						if (bc % 2 == 1) WhiteBishop = true;
						else BlackBishop = true;
					}
					else
					{
					    BlackPiece = true;
					    WhitePiece = true;
					    AnyPiece = true;
						if (bc % 2 == 1) WBpawnsOnW = true;
						else WBpawnsOnB = true;
					}
				}
			}
			// mustForce true needs two own bishops on both colours, bishop plus knight, two
			// knights with any counted opponent figure, or three knights. Example: a lone own
			// knight against an opponent pawn fails here but passes the other branch through
			// knightCount>0 && AnyPiece.
			return mustForce ?
				(
					( (bishopCount>=2 && WhiteBishop && BlackBishop) || ( bishopCount>=1 && knightCount>=1 ) ||
					( knightCount == 2 && BlackPiece ) || knightCount > 2 )
				) :
				(
					( (bishopCount>=2 && WhiteBishop && BlackBishop) || ( bishopCount>=1 && knightCount>=1 ) ||
					( knightCount == 2 && BlackPiece ) || knightCount > 2 ) ||
					(
						( bishopCount>0 && AnyPiece &&
							( PawnOrKnight || ( WhiteBishop && WBpawnsOnB ) || ( BlackBishop && WBpawnsOnW ) ) ) ||
						( knightCount>0 && AnyPiece ) ||
						( knightCount>0 && WhitePiece ) ||
						( knightCount>=2)
					
				));
		}
		
		/// <summary>
		/// add the cell to the move stack.
		/// </summary>
		/// <param name="from">the cell, where the figure used to stand at</param>
		/// <param name="to">the cell, where the figure will to stand at</param>
		private void AddMove(byte from, byte to)
		{
			// MakeRMove overwrites lastMove, so it is saved here and restored afterwards to keep
			// the caller's record intact.
			RMove oldMove = lastMove;

			MakeRMove(from, to);

			// The king square is read after the move so king moves are tested at their new cell;
			// player still names the mover, so the check looks for the other side's attacks.
			byte kingSqr = place[15+16*player];
			
			if (!IsSqAttacked(kingSqr))
				 moveCells.Add(to);
			// Undo must follow at once because it relies on the capture and castling fields
			// MakeRMove just set.
			UndoRMove();
			lastMove = oldMove;
		}

		/// <summary>
		/// Add possible moves of the pawn.
		/// </summary>
		/// <param name="cell">current location of the pawn</param>
		private void GenPawnMoves(byte cell)
		{
			byte sqr, bsqr;
			int dir, start; // current direction

			// start is the rank, taken as cell >> 4, from which a pawn may still take a double
			// step.
			if (player == PlayerColor.White)
			{
				dir=1;
				start=1;
			}
			else
			{
				dir=-1;
				start=6;
			}

			// generate pawn moves to an empty square ;)
			sqr = (byte)(cell + dir * GeneratorConsts.PawnMoveDirections[0]);
			bsqr = (byte)(cell + dir * GeneratorConsts.PawnMoveDirections[1]);
			// The double step is tried only after the single-step cell proved empty, so a pawn
			// cannot jump a blocker.
			if ((sqr & 0x88)==0 && board[sqr] == 0)
			{
				AddMove(cell, sqr);
				if ((bsqr & 0x88)==0 && (cell >> 4)==start &&
					board[bsqr] == 0)
				{
					AddMove(cell, bsqr);
				}
			}

			// and to an enemy-occupied sqare ;0)
			for (int i=0; i<GeneratorConsts.PawnAttackDirections.Length; i++)
			{
				bsqr = (byte)(cell + dir * GeneratorConsts.PawnAttackDirections[i]);
				if ((bsqr & 0x88)==0) // current position is in the board
				{
					byte f=board[bsqr];

					if (f != 32)
					{
						// A capture needs an enemy figure or the current en passant cell;
						// enPassant 0 counts as unset.
						if (IsEnemyFigure(bsqr) || (bsqr == enPassant && enPassant != 0))
							AddMove(cell, bsqr);
					}
				}
			}
		}

		/// <summary>
		/// Add possible moves of the knight.
		/// </summary>
		/// <param name="cell"></param>
		private void GenKnightMoves(byte cell)
		{
			for (int i=0; i<GeneratorConsts.KnightDirections.Length; i++)
			{
				byte sqr = (byte)(cell + GeneratorConsts.KnightDirections[i]);
				if ((sqr & 0x88)==0) // current position is in the board
				{
					byte f=board[sqr];

					if (f != 32)
					{
						// moving to a free square
						if (IsEnemyFigure(sqr) || f == 0)
							AddMove(cell, sqr);
					}
				}
			}
		}

		/// <summary>
		/// Add possible moves of a long figure
		/// </summary>
		/// <param name="cell"></param>
		/// <param name="figure"></param>
		private void GenLongFigureMoves(byte cell, byte figure)
		{
			// get number of first and last possible direction
			int dirl=GeneratorConsts.DirectionsL[figure];
			int dirh=GeneratorConsts.DirectionsH[figure];

			// Negative bounds mean the type has no ray directions, so nothing is generated.
			if (dirl<0 || dirh<0) return;

			for (int i=dirl; i<=dirh; i++)
			{
				int type=0;
				// type accumulates the step offset, so each pass goes one cell further until the
				// ray leaves the board, meets 32, or reaches an occupied cell, which is taken only
				// if it holds an enemy.
				while (true)
				{
					type+=GeneratorConsts.FigureDirections[i];
					
					byte sqr=(byte)(cell + type);
					if ((sqr & 0x88)!=0) break;
					
					byte f=board[sqr];
					if (f == 32) break;

					if (f == 0)
					{
						AddMove(cell, sqr);
						continue;
					}
					
					if (IsEnemyFigure(sqr))
						AddMove(cell, sqr);
					break;
				}
			}
		}

		/// <summary>
		/// Add possible moves of the king
		/// </summary>
		/// <param name="cell"></param>
		private void GenKingMoves(byte cell)
		{
			int type;
			byte sqr;
			int i;
			byte f;

			for (i=0; i<8; i++)
			{
				type=GeneratorConsts.FigureDirections[i];
				sqr=(byte)(cell + type);
				if ((sqr & 0x88)!=0) continue;
					
				f=board[sqr];
				if (f == 32) continue;

				if (IsEnemyFigure(sqr) || f == 0)
					AddMove(cell, sqr);
			}
			byte rSq, kFr1, kFr2, kT;
			bool bCastle;

			// Castling rights live on rook slots 13 and 12 (plus 16 for black) holding type 7.
			// Slot 13 sends the king to cell 2 (0x72 for black), which MakeRMove pairs with the
			// rook going from 0 to 3; cells 1 to 3 must be empty and the king's cell and cells 2
			// and 3 unattacked.
			if  ((piece[13+player*16] & 15) == 7) //col.OO
			{
				rSq = (byte)(1+player*0x70);
				kFr1 = (byte)(2+player*0x70);
				kFr2 = (byte)(3+player*0x70);
				bCastle =
					(board[rSq]==0)&&
					(board[kFr1]==0)&&
					(board[kFr2]==0);
				bCastle = bCastle&&(!IsSqAttacked(kFr1));
				bCastle = bCastle&&(!IsSqAttacked(kFr2));
				bCastle = bCastle&&(!IsSqAttacked(cell));
				if (bCastle) AddMove(cell, kFr1);
			}

			// Slot 12 sends the king to cell 6 with the rook going from 7 to 5; for black that is
			// 118 with the rook from 119 to 117.
			if  ((piece[12+player*16] & 15) == 7) //col.OOO
			{
				kFr1 = (byte)(5+player*0x70);
				kT = (byte)(6+player*0x70);
				bCastle =
					(board[kFr1]==0)&&
					(board[kT]==0);
				bCastle = bCastle&&(!IsSqAttacked(cell));
				bCastle = bCastle&&(!IsSqAttacked(kFr1));
				bCastle = bCastle&&(!IsSqAttacked(kT));
				if (bCastle) AddMove(cell, kT);
			}
		}

		private RMove MakeRMove(byte from, byte to)
		{
			bReturnRook = false;
			byte r = 0x88;
			byte d = 0x88;
			bool bCastling;
			byte c;
			byte i, j;
			byte p1, p2;

			// A king landing on one of the four castling targets fixes the rook's start r and end
			// d; any other target leaves both at 0x88, meaning no castling.
			if ((board[from] & 15) == Figures.King)
			switch (to)
			{  //black OO-O
				case 118:
					r=119;
					d=117;
					break;
				//black oo-o
				case 114:
					r=112;
					d=115;
					break;
				//white OO-O
				case 6:
					r=7;
					d=5;
					break;
				//white oo-o
				case 2:
					r=0;
					d=3;
					break;
			}

			// fill the list to perform unmove
			lastMove.from = from;
			lastMove.to = to;
			lastMove.figure = board[from];
			lastMove.target = 0;
			uncastling1 = -1;
			uncastling2 = -1;

			// Castling also requires a two-cell king step and a rook at r whose piece value still
			// has type 7.
			if (r == 0x88) bCastling = false;
			else bCastling = (Math.Abs(from - to)==2 &&
				(piece[board[r+8]] & 15 )==7);

			// en passant move
			if (to == enPassant && enPassant != 0 &&
				(board[from] & 15)==Figures.Pawn)
			{
				// The captured pawn sits one rank behind the target: 16 below for white, 16 above
				// for black.
				c=to;
				if (player == PlayerColor.White)
				{
					c-=16;
					lastMove.target = (byte)(Figures.Pawn+16);
				}
				else
				{
					c+=16;
					lastMove.target = (byte)(Figures.Pawn);
				}
				// targetIndex is read before board[c] is cleared; place 0x88 marks the captured
				// pawn as off the board.
				targetIndex = board[c+8];
				targetCell = c;

				board[to] = board[from];
				board[to+8] = board[from+8];
				board[from] = 0;
				board[c] = 0;
				piece[targetIndex] = 0;
				place[targetIndex] = 0x88;
				place[board[to+8]]=to;
			}
			else
			{

				// castling move
				if (bCastling)
				{
					// King and rook move together; only the rook's piece value drops by 3, which
					// removes its castling type.
					i=board[from+8];
					j=board[r+8];
					board[to]=board[from];
					board[to+8]=i;
					board[from]=0;
					board[d]=board[r];
					board[d+8]=j;
					board[r]=0;
					place[i]=to;
					piece[j]-=3;
					place[j]=d;
				}
				else
				{
				// normal move
					lastMove.target = board[to];
					// Records a captured castling-capable rook so undo can restore its rights.
					if (piece[board[to+8]] == 7 || piece[board[to+8]] == 23)
						bReturnRook = true;
											
					if (board[to] != 0)
					{
						targetIndex = board[to+8];
						targetCell = to;
						piece[targetIndex] = 0;
						place[targetIndex] = 0x88;
					}

					p1 = board[from+8];
					board[to]=board[from];
					board[to+8]=p1;
					board[from]=0;
					place[p1]=to;
					// Moving a type 7 rook drops its own rights; moving a type 6 figure drops the
					// rights of both of the mover's rook slots 12 and 13.
					if  ((piece[p1] & 15) == 7) //can castling?
					{
						piece[p1]-=3; // forbid castling
						uncastling1 = p1;
					}
					if  ((piece[p1] & 15) == 6) //can castling?
					{
						p1 = (byte)(12+player*16);
						p2 = (byte)(13+player*16);
						
						if  ((piece[p1] & 15) == 7) //col.OO
						{
							uncastling1=p1;
							piece[p1]-=3; // forbid castling
						}

						if  ((piece[p2] & 15) == 7) //col.OOO
						{
							uncastling2=p2;
							piece[p2]-=3; // forbid castling
						}
					}
				}
			}
			return lastMove;
		}

		/// <summary>
		/// Reverts the latest MakeRMove from lastMove and the capture and castling fields; another
		/// MakeRMove in between would overwrite them.
		/// </summary>
		private void UndoRMove()
		{
			byte r = 0x88;
			byte d = 0x88;

            // Derives the castling rook cells from the target as MakeRMove does; only the castling
            // branch below uses them.
            switch (lastMove.to)
            {
                //black OO-O
                case 118:
                    r = 119;
                    d = 117;
                    break;
                //black oo-o
                case 114:
                    r = 112;
                    d = 115;
                    break;
                //white OO-O
                case 6:
                    r = 7;
                    d = 5;
                    break;
                //white oo-o
                case 2:
                    r = 0;
                    d = 3;
                    break;
            }

			// unmove an en passant move
			if (lastMove.to == enPassant && enPassant != 0 &&
				(lastMove.figure & 15)==Figures.Pawn)
			{
				board[lastMove.from] = lastMove.figure;
				board[lastMove.from+8]=board[lastMove.to+8];
				board[lastMove.to] = 0;
				board[targetCell] = (byte)(lastMove.target);
				board[targetCell+8] = targetIndex;
				place[board[lastMove.from+8]] = lastMove.from;
				piece[targetIndex] = (byte)(lastMove.target);
				place[targetIndex]=targetCell;
			}
			else

				// unmove of castling move
			if ((lastMove.figure & 15)==Figures.King &&
				Math.Abs(lastMove.from-lastMove.to)==2)
			{
				// The king's index is read from the target cell and the rook's from d; adding 3 to
				// the rook's piece value restores its castling type.
				byte p1=board[lastMove.to+8];
				byte p2=board[d+8];
				board[lastMove.from] = lastMove.figure;
				board[lastMove.from+8]=p1;
				board[lastMove.to] = 0;
				board[r] = board[d];
				board[r+8] = board[d+8];
				board[d] = 0;
				place[p1]=lastMove.from;
				piece[p2]+=3;
				place[p2]=r;
			}
			else //unmove a common move
			{
				byte p1=board[lastMove.to+8];
				board[lastMove.from] = lastMove.figure;
				board[lastMove.from+8]=p1;
				place[p1] = lastMove.from;
				// Only indices above 0 are restored; -1 means nothing was changed.
				if (uncastling1 > 0)
					piece[uncastling1]+=3;	// rescind forbid castling
				if (uncastling2 > 0)
					piece[uncastling2]+=3;	// rescind forbid castling
				// A non-zero target means a capture, so the captured figure and its index return
				// to the target cell.
				if (lastMove.target != 0)
				{
					board[lastMove.to] = (byte)(lastMove.target);
					board[lastMove.to+8] = targetIndex;
					piece[targetIndex] =(byte)(lastMove.target);
					if (bReturnRook)
						piece[targetIndex] += 3;
					place[targetIndex]=targetCell;
				}
				else board[lastMove.to] = 0;
			}
		}

		/// <summary>
		/// Any legal move means the game goes on; otherwise check decides between mate and
		/// stalemate, with player value 0 giving WhiteMated.
		/// </summary>
		public PositionResult TestForMates()
		{
			if (IsAnyMove(player))
				return PositionResult.InProgress;
			
			if (IsPlayerCheck(player))
			{
				if (player == 0)
					return PositionResult.WhiteMated;
				else
					return PositionResult.BlackMated;
			}
			
			return PositionResult.StaleMate;
		}

	}
}
