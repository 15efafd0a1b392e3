/*
 * Holds the static tables Generator relies on: slot ranges per piece type, move and attack steps
 * on the 0x88 board, the initial position and three special moves. The static constructor also
 * fills AttackTab, which maps a square difference to the piece codes able to cover it and the step
 * to walk.
 */
using System.Collections;

namespace Rendario.Chess.Gamer
{
	public class GeneratorConsts
	{

		// indices of the rooks in the piece arrays
		protected const int a1RookSquare = 13, h1RookSquare = 12, a8RookSquare = 29, h8RookSquare = 28;

		// attack tab

		protected class AttackRec
		{
			/// <summary>
			/// The step walked from attacker toward target, as NFlags uses it.
			/// </summary>
			public int Step;
			/// <summary>
			/// Indexed by full piece code, black codes being 16 higher.
			/// </summary>
			public bool[] PieceSet = new bool[32];
		}
		// end of attack tab


		protected static int[] FirstSquare, LastSquare, DirectionsL, DirectionsH, FigureDirections,
			PawnMoveDirections, PawnAttackDirections, KnightDirections, FirstAttackStep, LastAttackStep, AttackSteps, PawnDir, PawnStartRanks, PromotionRanks;
		protected static byte[] initialPiece, initialPlace;
		protected static Move OpenBracket, CloseBracket, NullMove;
		protected static Hashtable AttackTab;
		// initial position

		protected const byte initialPlayer = 0;
		protected const byte initialEnPassant = 0;
		/// <summary>
		/// Only the four fields ConstructEPD writes, so IsStartInitial can compare strings.
		/// </summary>
		protected const string initialEPD = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq -";

		static GeneratorConsts()
		{

			// First and last squares of pieces' arrays
			FirstSquare = new int[] {-1, 0, 8, 10, h1RookSquare, 14, 15, h1RookSquare, 0};
			LastSquare = new int[] {-1, 7, 9, 11, a1RookSquare, 14, 15, a1RookSquare, 7};

			// possible directions of moves
			DirectionsL = new int[] {-1, -1, -1, 4, 0, 0, 0, 0};
			DirectionsH = new int[] {-1, -1, -1, 7, 3, 7, 7, 3};

			// rook and bishop directions
			FigureDirections = new int[] {-1, 1, -16, 16, -15, 15, -17, 17};

			// pawn move directions
			PawnMoveDirections = new int[] {16, 32};

			// pawn capture directions
			PawnAttackDirections = new int[] {15, 17};

			// knight directions
			KnightDirections = new int[] {31, 33, 18, -14, -31, -33, -18, 14};

			// attack steps of each piece: AttackSteps[FirstAttackStep[piece]..LastAttackStep[piece]]
			FirstAttackStep = new int[] {0, 1, 9, 1, 5, 1, 1, 5, 2};
			LastAttackStep = new int[] {0, 2, 16, 4, 8, 8, 8, 8, 3};
			AttackSteps = new int[] {0, 17, 15, -17, -15, 16, -16, 1, -1, -14, 14, -18, 18, -31, 31, -33, 33};


			// forward and backward moving of pawns
			PawnDir = new int[] {16, -16};

			// ranks the pawns start on (and may step two squares from)
			PawnStartRanks = new int[] { 16, 96 };

			// ranks the pawns promote on
			PromotionRanks = new int[] { 112, 0 };

			// initial piece placement
			initialPiece = new byte[]
				{
					Figures.WPawn, Figures.WPawn, Figures.WPawn, Figures.WPawn,
					Figures.WPawn, Figures.WPawn, Figures.WPawn, Figures.WPawn,
					Figures.WKnight, Figures.WKnight, Figures.WBishop, Figures.WBishop,
					Figures.WUncastlingRook, Figures.WUncastlingRook, Figures.WQueen, Figures.WKing,
					Figures.BPawn, Figures.BPawn, Figures.BPawn, Figures.BPawn,
					Figures.BPawn, Figures.BPawn, Figures.BPawn, Figures.BPawn,
					Figures.BKnight, Figures.BKnight, Figures.BBishop, Figures.BBishop,
					Figures.BUncastlingRook, Figures.BUncastlingRook, Figures.BQueen, Figures.BKing
				};

			// initial position
			initialPlace = new byte[]
				{
					16, 17, 18, 19, 20, 21, 22, 23, 1, 6, 2, 5, 7, 0, 3, 4, 
					96, 97, 98, 99, 100, 101, 102, 103, 113, 118, 114, 117, 
					119, 112, 115, 116
				};

			// some "special" moves
			OpenBracket = new Move(0xE000, 0, 0);

			CloseBracket = new Move(0xF000, 0, 0);

			NullMove = new Move(0x80, 0, 1);

			AttackTab = new Hashtable();
			SetAttackTab();
		}

		private static void SetAttackTab()
		{

			int i, sq;
			AttackRec r;

			// Types 3, 4 and 5 get every multiple from 1 to 7 of each of their directions, for
			// both colours.
			for (int pc = 3; pc <= 5; pc++)
			{
				for (int ind = DirectionsL[pc]; ind <= DirectionsH[pc]; ind++)
				{
					i = FigureDirections[ind];
					sq = i;
					for (int k = 1; k <= 7; k++)
					{
						// Differences between squares lie within ±119, so masking with 0xFF keeps
						// keys distinct: -1 becomes 255, while positive differences stay below
						// 120.
						if (AttackTab.ContainsKey(sq & 0xFF))
							r = (AttackRec)AttackTab[sq & 0xFF];
						else
							AttackTab.Add(sq & 0xFF, r = new AttackRec());

						r.PieceSet[pc] = true;
						r.PieceSet[pc + 16] = true;
						r.Step = i;
						sq += i;
					}
				}
			}

			for (int i1 = 0; i1 < 8; i1++)
			{
				i = KnightDirections[i1];
				if (AttackTab.ContainsKey(i & 0xFF))
					r = (AttackRec)AttackTab[i & 0xFF];
				else
					AttackTab.Add(i & 0xFF, r = new AttackRec());

				r.PieceSet[2] = true;
				r.PieceSet[18] = true;
				r.Step = KnightDirections[i1];
			}

			// King offsets were already created, with their Step, by the ray loop, so no Step is
			// set here.
			for (int j = 0; j < 8; j++)
			{
				i = FigureDirections[j];
				if (AttackTab.ContainsKey(i & 0xFF))
					r = (AttackRec)AttackTab[i & 0xFF];
				else
					AttackTab.Add(i & 0xFF, r = new AttackRec());

				r.PieceSet[6] = true;
				r.PieceSet[22] = true;
			}

			i = 0;
			// White pawns (code 1) get offsets 17 and 15, black ones (code 17) get -15 and -17; i
			// moves from 0 to 16 between the two passes.
			for (byte pl = 0; pl <= 1; pl++)
			{

				if (pl == 0)
				{
					sq = 0x11;
				}
				else sq = -15;

				if (AttackTab.ContainsKey(sq & 0xFF))
					r = (AttackRec)AttackTab[sq & 0xFF];
				else
					AttackTab.Add(sq & 0xFF, r = new AttackRec());

				r.PieceSet[1 + i] = true;

				sq -= 0x02;
				if (AttackTab.ContainsKey(sq & 0xFF))
					r = (AttackRec)AttackTab[sq & 0xFF];
				else
					AttackTab.Add(sq & 0xFF, r = new AttackRec());
				r.PieceSet[1 + i] = true;
				i += 16;
			}
		}

	}
}
