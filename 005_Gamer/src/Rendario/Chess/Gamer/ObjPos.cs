using System;
using System.Collections.Generic;
using System.Text;

namespace Rendario.Chess.Gamer
{
	
	/// <summary>
	/// Class represents a position with move tree.
	/// </summary>
	public class ObjPos : Rules
	{
		
		/// <summary>
		/// LC has MaxMove + 1 entries, and the slot after the last move of a line is also used,
		/// which bounds the half-moves on one path.
		/// </summary>
		const int MaxMove = 1000;
		/// <summary>
		/// Bounds both the variant stack and the board-copy stack.
		/// </summary>
		const int MaxDepth = 127;
		/// <summary>
		/// SqPc values of bracket entries in MS; they are never interpreted as moves.
		/// </summary>
		const ushort SQVarOpen = 0xE000;
		const ushort SQVarClose = 0xF000;
		/// <summary>
		/// BoardStatus value under which LnAdd does not advance and OpenVariantAfter leaves LnCur
		/// on the current move.
		/// </summary>
		const short SilentMode = 1;
		/// <summary>
		/// Bit set in EPiece by GameFormNotation when the side to move is in check after the move.
		/// </summary>
		const byte PCheck = 32;
		/// <summary>
		/// List of moves.
		/// </summary>
		/// <remarks>
		/// Each active move (main move or move of variant excluding variant entries) 
		/// is represented in list with corresponding Move object.
		/// Variant entries are represented with standart character codes: 
		/// '(' - 0xE000 and ')' - 0xF000 (ZipperGenerator.OpenBracket and ZipperGenerator.CloseBracket constants respectively).
		/// Every value in list also holds piece coloring and game ending information.
		/// To manage moves in GameList, an array LC is used which contains indexes of GameList items which lead to position.
		/// </remarks>
		protected List<Move> MS;
		
		/// <summary>
		/// List of comments which are bounded to moves of GameList list.
		/// </summary>
		/// <remarks>
		/// Since elements of list of moves and its items have the same index, every entity can be matched with one another.
		/// </remarks>
		protected List<Anot.CommentSet> Ant;


		/// <summary>
		/// Maximal number of item in list of moves (== GameList.Count).
		/// </summary>
		public int MaxCounter;
		
		/// <summary>
		/// Current position in list of moves.
		/// </summary>
		public int Counter;
		
		/// <summary>
		/// Array of indexes of list of moves which correspond to a undergoing position.
		/// </summary>
		public int[] LC;
		
		/// <summary>
		/// Index of undergoing position in LC array (say, number of half-moves to a undergoing position).
		/// </summary>
		public int LnCur;
		
		/// <summary>
		/// Quantity of moves of a current line.
		/// </summary>
		public int LnTotal;
		
		/// <summary>
		/// Index of the first move of a current line.
		/// </summary>
		public int LnStart;

		/// <summary>
		/// Number of interpreted moves of a current line.
		/// </summary>
		public int LnDone;

		/// <summary>
		/// Class for storing current variant level, position in line and position in moves list for each variant level.
		/// </summary>
		struct StackRec
		{
			/// <summary>
			/// Saved LnStart, LnCur and Counter of the enclosing line, restored by PopStack.
			/// </summary>
			public int StartMv; //LnStart
			public int ThisMv;  //LnCur
			public int ThisCnt;  //Counter
		}

		StackRec[] VStack;

		/// <summary>
		/// represents current variant level.
		/// </summary>
		int VariantLevel;
		
		
		/// <summary>
		/// class stores current position information (player who moves and piece position)
		/// </summary>
		class BoardCopy
		{
			public byte player;
			public byte enPassant;
			public byte[] board = new byte[128];
			public byte[] piece = new byte[32];
			public byte[] place = new byte[32];				
		}

		/// <summary>
		/// BoardCopy objects' stack
		/// </summary>
		BoardCopy[] ElemsStack;


		int ElemsStackDepth;


		/// <summary>
		/// bitmask for current game state flags
		/// </summary>
		short BoardStatus;
		
		
		/// <summary>
		/// Number of item preceding start of variant
		/// </summary>
		int SeqCount;
		
		
		/// <summary>
		/// Initializes new instance of ObjPos class
		/// </summary>
		public ObjPos() : base()
		{
			CreateArrays();
			Init();
		}


		/// <summary>
		/// Initializes new instance of ObjPos class using another instance as a source.
		/// All data is copied.
		/// </summary>
		/// <param name="from"> Source object for data copying.</param>
		public ObjPos(ObjPos from)
			: base(from)
		{
			CreateArrays();

			//copy data from other instance
			MS = new List<Move>(from.MS);
			Ant = new List<Anot.CommentSet>();
			foreach (Anot.CommentSet cs in from.Ant)
			{
				if (cs == null)
				{
					Ant.Add(null);
				}
				else
				{
					Ant.Add(new Anot.CommentSet(cs));
				}
			}
			MaxCounter = from.MaxCounter;
			Counter = from.Counter;
			from.LC.CopyTo(LC, 0);
			LnCur = from.LnCur;
			LnTotal = from.LnTotal;
			LnStart = from.LnStart;
			LnDone = from.LnDone;
			from.VStack.CopyTo(VStack, 0);
			VariantLevel = from.VariantLevel;
			from.ElemsStack.CopyTo(ElemsStack, 0);
			ElemsStackDepth = from.ElemsStackDepth;
			BoardStatus = from.BoardStatus;
			SeqCount = from.SeqCount;
		}
		

		/// <summary>
		/// Creates arrays for number of obects
		/// </summary>
		void CreateArrays()
		{
			this.MS = new List<Move>();
			Ant = new List<Anot.CommentSet>();
			// One extra slot, because LC[LnTotal + 1] always holds the counter of the entry ending
			// the line.
			LC = new int[MaxMove + 1];
			VStack = new StackRec[MaxDepth + 1];
			ElemsStack = new BoardCopy[MaxDepth + 1];
			for (int i = 0; i <= MaxDepth; i++)
				ElemsStack[i] = new BoardCopy();
		}
		
		
		/// <summary>
		/// Initializes variables in constructor methods.
		/// </summary>
		void Init()
		{
			Counter = 0;
			LnCur = 0;
			LnDone = 0;
			LnTotal = 0;
			LnStart = 1;
			MaxCounter = 1;
			VariantLevel = 0;
			BoardStatus = 0;
			this.MS.Clear();
			// MS and Ant always have the same length, with index 0 opening and the last index
			// closing the main line; an empty game is the two brackets and MaxCounter 1.
			this.MS.Add(GeneratorConsts.OpenBracket);
			this.MS.Add(GeneratorConsts.CloseBracket);
			Ant.Clear();
			Ant.Add(null);
			Ant.Add(null);
			LC[0] = 0;
			LC[1] = 1;

			// LC must be set up before this call, because LnGotoAB reads LC[0].
			this.LnGotoAB(0, true);
			
			ElemsStackDepth = 0;
		}
		

		/// <summary>
		/// Sets instance to a state defined in ZipperChess initializer.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			this.Init();
		}


		/// <summary>
		/// Adds a move as a next move of a current position.
		/// </summary>
		/// <param name="mv">Move.</param>
		/// <param name="after">Insert before (false) or after (true) of the undergoing position.</param>
		public void LnAddAB(ref Move mv, bool after)
		{
			//insert before undergoing position
			bool fl = false;
			//if undergoing line position is the last
			if (LnDone == LnCur) Counter = LC[++LnCur];
			//is it the last line
			if (!(LnDone < LnTotal))
			{
				// At the end of the line a slot is inserted; inside the line the move at Counter
				// is overwritten and later moves stay.
				LnTotal = LnDone + 1;
				// The closing entry moves to the new end before Sdvig shifts LC entries after
				// LnCur by one.
				LC[LnTotal + 1] = LC[LnTotal];
				Sdvig(1);
			}
			else fl = true;

			//eval flags
			FormSourceFlags(ref mv);

			if (after)
			{
				MakeMove(mv);
				FormMateFlags(ref mv);
				LnDone++;
			}
			else
			{
				// The board is restored after the move, so the position stays before it while the
				// flags are computed on the position after it.
				SaveState();
				MakeMove(mv);
				FormMateFlags(ref mv);
				LoadState();
			}

			//store interpreted move
			MS[Counter] = mv;
			// A replaced or inserted move starts with no annotations.
			Ant[Counter] = null;
			
			//count number of player
			player = (byte)((LnDone + movesOffset) & 1);
		}

		/// <summary>
		/// Adds a move as a next move after a current position.
		/// </summary>
		/// <param name="mv">Move.</param>
		public void LnAddB(ref Move mv)
		{
			//insert before undergoing position

			//if undergoing line position is the last
			if (LnDone == LnCur) Counter = LC[++LnCur];
			//is it the last line
			if (!(LnDone < LnTotal))
			{
				LnTotal = LnDone + 1;
				LC[LnTotal + 1] = LC[LnTotal];
				Sdvig(1);
			}

			//store interpreted move
			MS[Counter] = mv;
			// Unlike LnAddAB, no flags are formed and the board is not changed.
			Ant[Counter] = null;
			
			//count number of player
			player = (byte)((LnDone + movesOffset) & 1);
		}

		/// <summary>
		/// Adds a move as a next move after a current position.
		/// </summary>
		/// <param name="mv">Move.</param>
		public void LnAdd(ref Move mv)
		{
			LnAddAB(ref mv, true);
			// In SilentMode the position stays where LnAddAB left it.
			if (BoardStatus == 0)
				LnGotoAB(LnCur + 1, false);
		}


		/// <summary>
		/// Adds a move as a first move of a next variant of a current position.
		/// If such variant already exists, it just becomes a current position.
		/// </summary>
		/// <param name="mv">Move.</param>
		/// <returns>true, if move was added as a first move of a new vatiant, otherwise false.</returns>
		public bool LnAddAsVariant(ref Move mv)
		{
			bool added = false;
			// With no next move there are no variants to search, so the move simply extends the
			// line.
			if (LnDone == LnTotal) //at the end of line - add to end
			{
				LnAddAB(ref mv, true);
				added = true;
			}
			else
			{
				// A match on the next main move itself also counts as found, so no duplicate
				// variant is created.
				int pos = FindVariantByFirstMove(mv);
				if (pos == -1) //not found - create new variant
				{
					// The new variant is stored before the next move, so that move must become
					// current before opening.
					LnGotoNext(true);
					LnOpen();
					LnAddAB(ref mv, true);
					pos = Counter;
					LnClose();
					added = true;
				}
				// GoToPosition rebuilds LC for the line holding pos, so the new or found variant
				// becomes the current line.
				GoToPosition(pos, true);
			}
			return added;
		}

		/// <summary>
		/// Finds a variant with known first move.
		/// </summary>
		/// <param name="move">First move of a variant.</param>
		/// <returns>Counter of a first move of a variant, otherwise -1 if not found.</returns>
		int FindVariantByFirstMove(Move move)
		{
			int cnt;
			int i;
			// Variants of a move are stored immediately before it in MS, for example "e4 ( c5 )
			// e5" keeps c5 as an alternative to e5.
			cnt = LC[LnCur + 1] - 1; //previous move (supposedly a VARIANT CLOSE)
			byte level = 0;

			//check if move is the next move
			if (move.IsEqual(MS[LC[LnCur + 1]])) return LC[LnCur + 1];

			Move mv;
			int sq;
			for (i = cnt; i >= 0; i--)
			{
				mv = MS[i];
				sq = mv.SqPc;
				if (level == 0)
				{
					// The first non-bracket entry at level 0 is the previous move, so no earlier
					// variant can belong to this move.
					if (sq != SQVarClose) break; //main line - end search
				}
				if (sq == SQVarClose) // variant close
					level++;
				else if (MS[i].SqPc == SQVarOpen) // variant open
				{
					level--;
					if (level == 0)
					{
						// A level-0 open bracket starts a sibling variant, whose first move
						// follows it.
						if (move.IsEqual(MS[i + 1])) return i + 1;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns array of moves from start of a line to the current position.
		/// </summary>
		/// <returns>Moves from start of a line to the current position.</returns>
		public Move[] GetLineMovesToCurrent()
		{
			Move[] line = new Move[LnCur];
			for (int i = 1; i <= LnCur; i++)
			{
				line[i - 1] = MS[LC[i]];
			}
			return line;
		}


		/// <summary>
		/// Removes a current move.
		/// </summary>
		/// <returns>True, if succedeed, otherwise false.</returns>
		public bool LnDelete()
		{
			// Only the last move of a line can be deleted, never the start position.
			if (LnCur != LnTotal || LnCur == 0 || Counter == 0) return false;

			//if variant: remove brackets and contents
			if (MS[Counter - 1].SqPc == SQVarOpen && Counter != 1)  
			{
				// A move that is the only move of a variant takes its brackets with it; Counter 1
				// is excluded because index 0 is the main-line frame.
				RemoveFromStream(Counter - 1, Counter + 1);
			}
			//move follows variants
			else if (MS[Counter - 1].SqPc == SQVarClose) 
			{
				// Variants stored before the move are alternatives to it and are removed with it;
				// opencnt becomes the first entry of that variant block.
				int varcl = 0, opencnt = -1;
				for (int j = Counter - 1; j >= 0; j--)
				{
					int sq = MS[j].SqPc;
					if (varcl == 0 && sq != SQVarClose)
					{
						opencnt = j + 1;
						break;
					}
					if (sq == SQVarClose) varcl++;
					else if (sq == SQVarOpen) varcl--;
				}
				// If the block directly follows an enclosing open bracket, the enclosing variant
				// is left empty and is removed through its close bracket.
				if (MS[opencnt - 1].SqPc == SQVarOpen && opencnt != 1) 
				{
					RemoveFromStream(opencnt - 1, Counter + 1);
				}
				else
					RemoveFromStream(opencnt, Counter);
			}
			else
			{
				RemoveFromStream(Counter, Counter);
			}
			// LC is not updated by RemoveFromStream, but the previous move lies before the removed
			// range, so its counter is still valid and GoToPosition rebuilds LC from it.
			GoToPosition(LC[LnCur - 1], true);
			return true;
		}


		/// <summary>
		/// Sets position to position specified by number. Sets status of instance to 'normal'.
		/// </summary>
		/// <param name="LnNew">Half-move number after which position is set.</param>
		public void LnGoto(int LnNew)
		{
			//sets new game mode
			BoardStatus = SilentMode;
			LnGotoAB(LnNew, true);
		}


		/// <summary>
		/// Inserts 'n' items at a place of a next item in list of moves.
		/// </summary>
		/// <param name="n">Number of items to insert.</param>
		public void Sdvig(int n)
		{
			if (n > 0)
			{
				// Empty slots are inserted at Counter in both lists to keep Ant aligned with MS.
				this.MS.InsertRange(Counter, new Move [n]);
				for (int i = 0; i < n; i++)
				{
					Ant.Insert(Counter, null);
				}
				MaxCounter += n;
				// Only entries after LnCur point at or beyond Counter, so only they shift.
				for (int i = LnCur + 1; i <= LnTotal + 1; i++)
					LC[i] += n;
			}
		}


		/// <summary>
		/// removes items from list of moves and correspondence items from notation from fromCounter to toCounter inclusive.
		/// </summary>
		/// <param name="fromCounter">Start counter.</param>
		/// <param name="toCounter">End counter</param>
		public void RemoveFromStream(int fromCounter, int toCounter)
		{
			// The range is inclusive; for example 5..7 removes 3 entries. LC is left for the
			// caller to rebuild.
			int count = toCounter - fromCounter + 1;
			this.MS.RemoveRange(fromCounter, count);
			Ant.RemoveRange(fromCounter, count);
			MaxCounter -= count;
		}


		/// <summary>
		/// Goes to a position given as a move number.
		/// </summary>
		/// <param name="LnNew">Number of a move.</param>
		/// <param name="after">True, if position is after a move, false if before.</param>
		public void LnGotoAB(int LnNew, bool after)
		{
			int LastDone;

			if (LnNew < 0) //error processor - bad arguments
				return;

			// A target past the end is clamped to the closing entry, before it.
			if (LnNew > LnTotal)
			{
				
				LnNew = LnTotal + 1;
				after = false;
			}
			LnCur = LnNew;
			Counter = LC[LnNew];
			
			if (after) 
				LastDone = LnCur; 
			else 
				LastDone = LnCur - 1;
			
			// Moves cannot be undone, so going back replays from the start position.
			if (LnDone > LastDone)
			{
				//If position has to be set to its beginning, call SetStartPosition
				LnDone = 0;
				SetStartPosition();
			}
			// A single step forward applies one move instead of replaying.
			if (LastDone - LnDone == 1)
			{   
				//if position has to be set to a next move after it, just call MakeMove for a new move
				MakeMove(MS[LC[LastDone]]);
				player = (byte)((LastDone + movesOffset) & 1);
				LnDone = LastDone;
			}
			else
				//else call MakeMoves with given value
				MakeMoves(LastDone);
		}


		/// <summary>
		/// Goes to a position defined by move number LastDone. Prerequisites: there is a valid initial position, PieceSet interpretation, beginning-of-line move represents initial position.
		/// </summary>
		/// <param name="Last">Number of a move, after which position must be set.</param>
		void MakeMoves(int Last)
		{
			if (Last < 0) //move numbers start with 1, with 0 - start of a line
				Last = 0;
			
			// Last 0 never returns early, so it always resets to the start position.
			if (LnDone == Last && Last != 0) 
				return;
			
			Move mv;
			int j, i = LnDone + 1; //next move to interpret
			// Going backward, for example LnDone 5 and Last 3, replays moves 1 to 3 from the
			// start.
			if (i > Last) 
			{
				i = 1;    
				LnDone = 0;
			}

			
			if (LnDone == 0) 
				SetStartPosition();
			
			if (Last > 0)
			{
				for (j = i; j <= Last; j++)
				{
					mv =  MS[LC[j]];
					MakeMove(mv);
				}
			}
			player = (byte)((Last + movesOffset) & 1);
			LnDone = Last;
		}


		/// <summary>
		/// Evaluates all variants after a current position, returns first moves of every variant.
		/// </summary>
		/// <returns>Array of strings, each string having a first move of a variant.</returns>
		public string[] VariantFirstMoves()
		{
			int cnt = LC[LnCur + 1] - 1; //previous move (supposedly a VARIANT CLOSE)
			int level = 0;
			Move mv;
			int sq;
			// One entry for the next move itself plus one per variant; the call also sets
			// SeqCount.
			string[] res = new string[QuantityOfVariants(false) + 1];
			int numres = 0;

			res[numres++] = MS[LC[LnCur + 1]].AsString;

			int i;
			
			// Scanning backward lists the variant nearest the move first, the reverse of stream
			// order.
			for (i = cnt; i >= 0; i--)
			{
				mv = MS[i];
				sq = mv.SqPc;
				if (level == 0)
				{
					if (sq != SQVarClose) 
						break; // main line - end search
				}
				if (sq == SQVarClose) // variant close
					level++;
				else if (MS[i].SqPc == SQVarOpen) // variant open
				{
					level--;
					if (level == 0)
					{
						res[numres++] = MS[i + 1].AsString;
					}
				}
			}
			return res;
		}



		/// <summary>
		/// Processes a situation in which current position is before the first move of a variant.
		/// </summary>
		/// <returns>True, if such situation takes place.</returns>
		public bool FirstMoveInVariant()
		{
			return (LnStart == LnCur) && (VariantLevel > 0);
		}



		/// <summary>
		/// Goes into a variant of a current move.
		/// </summary>
		/// <param name="NumVar">Number of a variant, starting with 1.</param>
		public void IntoVariant(int NumVar)
		{
			int numOfVar,J;
			
			// This call sets SeqCount to the first move of the first variant, which the steps
			// below rely on.
			numOfVar = QuantityOfVariants();
			if (NumVar < 0 || NumVar > numOfVar) 
				return;

			// J starts on the open bracket of the first variant; each step jumps past a close
			// bracket to the next variant's open.
			J = SeqCount - 1;
			for (int i = 1; i < NumVar; i++)
				J = FindCloseVar(J)+1;
		
			SeqCount = J + 1;
			// The position moves before the move the variants replace.
			LnCur--;
			Counter = LC[LnCur];
			if (LnCur < LnDone) 
			{
				// If position has to be set to its beginning, call SetStartPosition
				LnDone = 0;
				SetStartPosition();
			}
			// LC entries before LnStart keep the enclosing line, so LC still describes the path
			// from the game start.
			SeqIntoVariant();
			LnGotoAB(LnStart, false);
		}


		/// <summary>
		/// Evaluates number of variants after a current move.
		/// </summary>
		/// <returns>Number of variants after a current move.</returns>
		public int QuantityOfVariants()
		{
			return QuantityOfVariants(true);
		} 


		/// <summary>
		/// Evaluates number of variants after a current move.
		/// </summary>
		/// <param name="after">True, if current move is included in calculation.</param>
		/// <returns>Number of variants after a current move.</returns>
		public int QuantityOfVariants(bool after)
		{
			int cnt;
			if (after) 
				cnt = LC[LnCur] - 1; //previous move (supposedly a variant close)
			else 
				cnt = LC[LnCur + 1] - 1; //previous move after current (supposedly a variant close)

			// cnt 0 or less would reach the main-line frame, which has no variants.
			if (cnt <= 0) return 0;
			
			int retn = 0;
			while (MS[cnt].SqPc ==  SQVarClose)
			{
				cnt = FindOpenVar(cnt - 1) - 1; //previous to variant open
				retn++;
			}
			// With "e4 ( c5 ) e5" at indices 1 to 5 and the current move e5, the loop counts 1
			// variant and SeqCount becomes 3, the c5 slot.
			SeqCount = cnt + 2;
			return retn;
		}
		
		
		/// <summary>
		/// Goes to a first move of a variant of current move.
		/// </summary>
		void SeqIntoVariant()
		{
			PushStack();
			Counter = SeqCount;
			LnStart = LnCur + 1;
			ScanForward(LnStart, Counter); //set new sizes
		}
		

		/// <summary>
		/// Goes to move after variant containing current move.
		/// </summary>
		void SeqFromVariant()
		{
			CloseVariantBefore();
			LnGoto(LnCur + 1);
		}
		

		/// <summary>
		/// Goes to a move after variant opening.
		/// </summary>
		public void FromVariant()
		{
			SeqFromVariant();
		}
		

		/// <summary>
		/// Goes to a position before opening of a variant containing current move.
		/// </summary>
		public void LnOpen()
		{
			if (LnCur > 0) 
				LnGotoAB(LnCur - 1, true);
			else 
				LnGotoAB(LnCur, true);
			OpenVariantAfter();
		}
		

		/// <summary>
		/// Closes variant containing current move.
		/// </summary>
		public void LnClose()
		{
			CloseVariantBefore();
			BoardStatus = SilentMode;
			LnGotoAB(LnCur + 1, true);
		}
		
		
		/// <summary>
		/// Sets instance status.
		/// </summary>
		/// <param name="NewMode">New instance status.</param>
		public void SetAB(short NewMode)
		{
			BoardStatus = NewMode;
			if (BoardStatus == SilentMode)
			{
				if (LnCur > LnDone && LnCur <= LnTotal)
				{
					MakeMoves(LnCur);
				}
				else
				{
					LnDone = 0;
					if (LnCur > 0) 
						MakeMoves(LnCur - 1);
				}
			}
		}

	
		/// <summary>
		/// Retuns a current move.
		/// </summary>
		/// <returns></returns>
		public Move LnMove()
		{
			return MS[Counter];
		}


		/// <summary>
		/// Adds a variant after current move.
		/// </summary>
		public void OpenVariantAfter()
		{
			PushStack();
			// The empty brackets go before the next move, making the new variant an alternative to
			// it.
			Counter = LC[LnCur + 1];
			ToStream(GeneratorConsts.OpenBracket);
			Counter++;
			ToStream(GeneratorConsts.CloseBracket);
			int temp = LnCur;
			// The new line shares all moves up to the current one and ends at the close bracket.
			LnTotal = temp;
			LnStart = temp + 1;
			LC[LnTotal + 1] = Counter;
			// In SilentMode Counter points at the open bracket and LnCur is unchanged.
			if (BoardStatus == SilentMode) 
				Counter--;
			else
				LnCur++;
			MakeMoves(LnTotal);
		}
		

		/// <summary>
		/// Closes variant containing current move.
		/// </summary>
		public void CloseVariantBefore()
		{
			int i = Counter;
			int sq;
			// Nested variants are skipped whole, so the loop stops on the close bracket of this
			// variant, leaving i one past it.
			do
			{
				sq = MS[i].SqPc;
				if (sq == SQVarOpen)
					i = FindCloseVar(i);
				i++;
			} while (sq != SQVarClose);
			// SeqCount is set one past i.
			SeqCount = i + 1;

			PopStack();

			// LC is rebuilt from just after the variant, which is where the enclosing line
			// continues.
			ScanForward(LnCur + 1, i);
			// Replaying from the start is forced because the board still holds the variant
			// position.
			LnDone = 0; //to force call SetStartPosition
			if (BoardStatus == SilentMode)
				MakeMoves(LnCur);
			else
				MakeMoves(LnCur - 1);
		}


		/// <summary>
		/// Saves words describing variant status in temporary storage.
		/// </summary>
		public void PushStack()
		{
			VStack[VariantLevel].StartMv = LnStart;
			VStack[VariantLevel].ThisMv = LnCur;
			VStack[VariantLevel].ThisCnt = Counter;
			// At MaxDepth the level stops rising, so deeper pushes overwrite the last record.
			if (VariantLevel < MaxDepth) //error processing
				VariantLevel++;
		}
		

		/// <summary>
		/// Sets variant status from values stored in temporary storage.
		/// </summary>
		public void PopStack()
		{
			VariantLevel--;
			LnStart = VStack[VariantLevel].StartMv;
			LnCur = VStack[VariantLevel].ThisMv;
			Counter = VStack[VariantLevel].ThisCnt;
		}
		

		/// <summary>
		/// Adds a next move to the stream at Counter-th position.
		/// </summary>
		/// <param name="mv">Move to add.</param>
		public void ToStream(Move mv)
		{
			// Counter is unchanged and points at the inserted item.
			Sdvig(1);
			MS[Counter] = mv; 
		}
	

		/// <summary>
		/// Scans for variant borders (starting from counter-th element), calculates size of pieces.
		/// </summary>
		/// <param name="LnNew">Move number.</param>
		/// <param name="Count">Counter.</param>
		public void ScanForward(int LnNew, int Count)
		{
			// Counter 0 is the main-line frame: scanning starts at index 1, skipping one variant
			// found there.
			if (Count == 0)
			{
				LnNew++;
				Count++;
				if (VarOpen(Count))
					Count = FindCloseVar(Count) + 1;
			}

			// LC entries below LnNew are kept and only the rest of the line is rewritten.
			LnTotal = LnNew - 1;
			int i;
			int sq;
			for (i = Count, sq = 0; i <= MaxCounter; i++)
			{
				int fc = MS[i].SqPc;
				if (fc == SQVarOpen)
					sq++;
				else
					if (fc == SQVarClose)
					{
						sq--;
						// An unmatched close bracket ends the line; its index becomes the closing
						// entry.
						if (sq < 0) break;
					}
					else
						if (sq == 0) LC[++LnTotal] = i;
			}
			// Without an unmatched close, the closing entry is MaxCounter + 1.
			LC[LnTotal + 1] = i;
		}


		/// <summary>
		/// Evaluates counter of a variant close after current counter.
		/// </summary>
		/// <param name="Count">Current counter.</param>
		/// <returns>Counter of a variant close.</returns>
		public int FindCloseVar(int Count)
		{
			int fc;
			int level = 0, maxlevel = 0;
			// Count is the open bracket itself, so the scan starts after it.
			for (int i = Count + 1; i <= MaxCounter; i++) 
			{
				fc = MS[i].SqPc;
				if (fc == SQVarOpen) 
				{
					level++;
					if (level > maxlevel) maxlevel = level;
				} 
				else if (fc == SQVarClose) 
				{
					if (level == 0) return i;
					else level--;
				}
			}
			// 0 is never a close bracket, so it means not found.
			return 0;
		}


		/// <summary>
		/// Evaluates counter of a variant open before current counter.
		/// </summary>
		/// <param name="Count">Current counter.</param>
		/// <returns>Counter of a variant open.</returns>
		public int FindOpenVar(int Count)
		{
			int fc;
			int level = 0;
			// The scan includes Count; callers pass the index before a close bracket so it is not
			// counted.
			for (int i = Count; i >= 0; i--) 
			{
				fc = MS[i].SqPc;
				if (fc == SQVarOpen) 
				{
					level--;
					if (level < 0) return i;
				} 
				else if (fc == SQVarClose)
					level++;
			}
			// 0 means not found, which is also the main-line open bracket.
			return 0;
		}


		/// <summary>
		/// Evaluates variant opening start.
		/// </summary>
		/// <param name="Count">Counter of variant opening.</param>
		/// <returns>True, if variant opening.</returns>
		public bool VarOpen(int Count)
		{
			return MS[Count].SqPc == SQVarOpen;
		}
		
		/// <summary>
		/// Evaluates variant closing.
		/// </summary>
		/// <param name="Count">Counter of variant closing.</param>
		/// <returns>True, if variant closing.</returns>
		public bool VarClose(int Count)
		{
			return MS[Count].SqPc == SQVarClose;
		}
		
		
		/// <summary>
		/// Evaluates counter of move.
		/// </summary>
		/// <param name="LnNum">Number of move.</param>
		/// <returns>Counter of move.</returns>
		public int LnCounter(int LnNum) 
		{ 
			if (LnNum >= LnStart)
				return LC[LnNum];
			else if (LnNum == LnStart - 1) //variant after half-move corresponding to zero index in list
			{
				// Just before a variant, the line continues at the move preceding that move's
				// whole block of variants.
				int i = LC[LnStart] - 1; //previous move (supposedly VarClose)
				while (MS[i].SqPc == SQVarClose) i = FindOpenVar(i - 1) - 1;
				return i;
			}
			else return 0;
		}
		
		/// <summary>
		/// Evaluates closest variant open.
		/// </summary>
		/// <returns>Counter of a variant open.</returns>
		public int LnOpenCounter() 
		{ 
			// A close bracket under Counter is stepped over so it is not taken as a nested level.
			if (MS[Counter].SqPc == SQVarClose)
				return FindOpenVar(Counter - 1);
			else
				return FindOpenVar(Counter);
			
		}
		
		/// <summary>
		/// Evaluates closest variant close.
		/// </summary>
		/// <returns>Counter of a variant close.</returns>
		public int LnCloseCounter() 
		{ 
			return LC[LnCur + 1];
		}
		
		
		/// <summary>
		/// Goes to a position defined by counter. Function 'tripled' starting position (see 'GoToStartPosition').
		/// </summary>
		/// <param name="Count">Counter.</param>
		/// <param name="after">True, if move is after variant or half-move before variant.</param>
		public void GoToPosition(int Count, bool after)
		{
			if (Count == 0)
			{
				GoToStartPosition();
				return;
			}
				
			System.Collections.ArrayList cm = new System.Collections.ArrayList();
			System.Collections.ArrayList opn = new System.Collections.ArrayList();
			
			int loccount = Count;
			if (Count == 0)
			{
				loccount = 1;
					after = true;
			}
			int Level;
			int i;
			int sq;
			
			
			// Forward pass: level-0 moves from Count to the end of the line, plus the unmatched
			// close bracket that ends it.
			for (i = loccount, Level = 0; i <= MaxCounter; i++)
			{
				Move mv = MS[i];
				if (mv.SqPc == SQVarOpen)
					Level++;
				else if (mv.SqPc == SQVarClose)
				{
					if (Level > 0) 
						Level--;
					else 
					{
						cm.Add(i);
						break;
					}
				}
				else if (Level == 0)
					cm.Add(i);
			}
			
			int end = 0;
			int start = -1;
			// Backward pass: level-0 moves before Count, going on through enclosing lines, so LC
			// holds the whole path from the game start; start is the first move after this line's
			// open bracket.
			for (i = loccount, Level = 0; i >= 0; i--)
			{
				Move mv = MS[i];
				sq = mv.SqPc;
				if (sq == SQVarClose)
					Level++;
				else if (sq == SQVarOpen)
				{
					if (Level > 0) 
						Level--;
					else
					{
						if (start < 0) 
							start = i + 1;
					}
				}
				else if (Level == 0) 
					opn.Add(i);
			}
			
			// Index 0 stands for the start position.
			opn.Add(0);
			
			// Count is in both lists and the close bracket is not a move. With "e4 ( c5 ) e5" at
			// indices 1 to 5 and Count 3, LC becomes 0, 1, 3, 4, 5, LnTotal 2 and LnStart 2.
			LnTotal = cm.Count + opn.Count - 3;
			int locind = 0;
			for (i = opn.Count - 1; i >= 0; i--)
				LC[locind++] = (int)opn[i];
			
			for (i = 1; i < cm.Count; i++)
				LC[locind++] = (int)cm[i];
			
			// One extra entry is written after the closing entry.
			if (cm.Count > 0)
				LC[locind++] = (int)cm[cm.Count - 1] + 1;
			else
				LC[locind++] = (int)opn[0] + 1;

			for (i = 0; i < LnTotal + 2; i++)
			{
				if (LC[i] == start)
				{
					LnStart = i;
					break;
				}
			}
			Counter = LC[1];
			LnCur = 1;
			LnDone = 0; //to force call SetStartPosition
			SetStartPosition();
			
			int nex = 0;
			for (i = 0; i < LnTotal + 2; i++)
			{
				if (LC[i] == Count)
				{
					nex = i;
					break;
				}
			}
			// The board is rebuilt from the start up to Count.
			LnGotoAB(nex, after);
        }
		

		/// <summary>
		/// Scans for variant and move borders, calculates size of pieces.
		/// </summary>
		public void GoToStartPosition()
		{
			System.Collections.ArrayList cm= new System.Collections.ArrayList();
			
			// The last index is the main-line close bracket and is not scanned.
			for (int i = 1, Level = 0; i < MaxCounter; i++)
			{
				Move mv = MS[i];
				if (mv.SqPc == SQVarOpen)
					Level++;
				else if (mv.SqPc == SQVarClose)
				{
					if (Level > 0)
						Level--;
					else
					{
						cm.Add(i);
						break;
					}
				}
				else
					if (Level == 0) cm.Add(i);
			}
			
			
			LnTotal = cm.Count;
			LC[0] = 0;
			for (int i = 0; i < cm.Count; i++)
				LC[i + 1] = (int)cm[i];
			
			// With no moves the closing entry is 1, the main-line close bracket.
			if (cm.Count > 0)
				LC[cm.Count + 1] = (int)cm[cm.Count - 1] + 1;
			else
				LC[cm.Count + 1] = 1;
			
			LnStart = 1;
			Counter = 0;
			LnCur = 0;
			LnDone = 0;
			SetStartPosition();
		}


		/// <summary>
		/// Goes to previous move.
		/// </summary>
		/// <param name="after">True, if position is after move., otherwise position is before move.</param>
		public void LnGotoPrev(bool after)
		{
			int LnNew = LnCur;
			if (LnNew > 0)
			{
				--LnNew;
				GoToPosition(LC[LnNew], after);
			}
		}
		

		/// <summary>
		/// Goes to next move.
		/// </summary>
		/// <param name="after">True, if position is after move., otherwise position is before move.</param>
		public void LnGotoNext(bool after)
		{
			int LnNew = LnCur;
			if (LnNew < LnTotal)
			{
				++LnNew;
				GoToPosition(LC[LnNew], after);
			}
		}
		

		/// <summary>
		/// Stores current instance status (board state).
		/// </summary>
		protected void SaveState()
		{
			// SaveState and LoadState must be paired in last-in, first-out order; the stack holds
			// MaxDepth + 1 copies.
			BoardCopy p = ElemsStack[ElemsStackDepth++];
			
			for (int i = 0; i < 128; i++) 
				p.board[i] = this.board[i];
			
			for (int i = 0; i < 32; i++)
			{
				p.piece[i] = this.piece[i];
				p.place[i] = this.place[i];
			}
			p.enPassant = this.enPassant;
			p.player = this.player;
		}
		

		/// <summary>
		/// Loads instance status (board state).
		/// </summary>
		protected void LoadState()
		{
			BoardCopy p = ElemsStack[--ElemsStackDepth];
			for (int i = 0; i < 128; i++) 
				board[i] = p.board[i];
			for (int i = 0; i < 32; i++)
			{
				piece[i] = p.piece[i];
				place[i] = p.place[i];
			}
			enPassant = p.enPassant;
			player = p.player;
		}
		
		
		/// <summary>
		/// Goes to the start of list.
		/// </summary>
		public void GotoStart()
		{
			// LC[0] is 0, so this rebuilds LC for the main line.
			ScanForward(0, LC[0]);
			LnCur = 0;
			LnStart = 1;
			LnDone = 0;
			Counter = 0;
			// The variant stack is reset rather than popped.
			VariantLevel = 0;
		}


		/// <summary>
		/// Forms flags for all moves in list of moves GameList and stores them.
		/// </summary>
		protected void GameFormNotation()
		{
			LnGotoAB(LnStart, false);
			for (int i = LnStart; i <= LnTotal; i++) 
			{
				// The slot is kept because IntoVariant and LnGotoAB move Counter.
				int lastC = Counter;
				Move mv = MS[Counter];
				FormSourceFlags(ref mv);
				
				// The count also sets SeqCount, which IntoVariant uses.
				int numvar = QuantityOfVariants();
				for (int j = 1; j <= numvar; j++) 
				{
					IntoVariant(j);
					GameFormNotation();
					FromVariant();
				}
				
				// Each variant is processed from the position before this move, and FromVariant
				// returns from it.
				LnGotoAB(i + 1, false);
				
				// After LnGotoAB, player is the side to move after move i.
				if (i == LnTotal)
					FormPlayerMateFlags(ref mv);
				else if (IsPlayerCheck(player)) 
					mv.EPiece |= PCheck;
				// mv is updated locally and must be stored back to keep the flags.
				MS[lastC] = mv;
			}
		}


		/// <summary>
		/// Gets a string representation of a list of moves ML.
		/// </summary>
		public string MSString
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (Move m in MS)
				{
					switch (m.SqPc)
					{
						case SQVarOpen:
							sb.Append('(');
							break;
						case SQVarClose:
							sb.Append(')');
							break;
						default:
							sb.Append(m.AsString);
							break;
					}
					sb.Append(' ');
				}
				return sb.ToString();
			}
		}


		/// <summary>
		/// Returns string array representing moves of a line without variation play.
		/// </summary>
		/// <returns>Array of notation of all moves from the start to the end of a line.</returns>
		public string[] GetNota()
		{
			// non-zero and non-special moves
			string[] str = new string[LnTotal];
			// Inside a variant LC also holds the moves of the enclosing lines before LnStart.
			for(int i=1; i<=LnTotal; i++)
			{
				str[i-1]=MS[LC[i]].AsString;
			}
			return str;
		}


		/// <summary>
		/// Evaluates at which move a current position is.
		/// </summary>
		public int MoveNumber
		{
			get
			{
				// For example, LnDone 3 with movesOffset 0 gives move 2, and LnDone 0 gives move
				// 1.
				return (LnDone + movesOffset) / 2 + 1;
			}
		}
	}
}
