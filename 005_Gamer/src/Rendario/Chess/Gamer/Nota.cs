/*
 * Builds a game record from reader elements, then renders it as text or as display trees. MS holds
 * entries, which are moves plus open and close markers. Ant holds the annotations at the same
 * index, so the two lists grow in step, and MaxCounter indexes the last entry. GameReset comes
 * first, GameAddElement appends, and GameAddStop closes the record and rewinds. A bracketed line
 * is stored just before a move and is printed after that move, starting at that move's number.
 */
using System;
using System.Text;
using System.Collections;
using Rendario.Chess.CADB;

namespace Rendario.Chess.Gamer
{
   public class Nota: Anot, Rendario.Chess.CADB.IGameReader
	{
      #region Contructors

      public Nota()
      {
      }

      public Nota(Nota from)
         :base((Anot)from)
      {
      }

      #endregion

      #region Implementation of Rendario.Chess.CADB.IGameReader

      /// <summary>
      /// Appends the close marker matching GameReset's opening one, so MaxCounter then indexes it,
      /// and then rewinds and rebuilds the notation.
      /// </summary>
      public void GameAddStop()
		{
			MS.Add(GeneratorConsts.CloseBracket);
			Ant.Add(null);
			MaxCounter++;
			Counter=0;
			GotoStart();
			GameFormNotation();
			LnGotoAB(0,true);
		}

		public void GameReset()
		{
			Reset();
			MS.Clear();
			// Index 0 is an open marker standing for the initial position, and its annotation slot
			// holds comments on that position.
			MS.Add(GeneratorConsts.OpenBracket);
			MaxCounter=0;
			Ant.Clear();
			Ant.Add(null);
		}

		public void GameAddElement(Element e)
		{
			switch (e.type)
			{
				case ElementType.Move:
					// Each entry gets a null annotation slot so Ant stays aligned with MS; the
					// side to move flips between 0 and 1.
					MS.Add(MakeDMove(e.Piece,e.From,e.To));
					Ant.Add(null);
					MaxCounter++;
					player=(byte)(1-player);

					break;
				case ElementType.OpVar:
					// The position is saved here and restored at the matching close marker, so
					// moves after the line continue from the saved position.
					SaveState();

					MS.Add(GeneratorConsts.OpenBracket);

					Ant.Add(null);

					MaxCounter++;
					break;
				case ElementType.ClVar:
					MS.Add(GeneratorConsts.CloseBracket);

					Ant.Add(null);

					MaxCounter++;
					LoadState();
					break;
				case ElementType.Text:
					// The first character is the annotation type and the rest is the comment,
					// attached to the entry added last (index 0 before any move).
					byte type=(byte)e.text[0];
					string comment=e.text.Substring(1);
					AntAddComment(MaxCounter,type,comment);
					break;
				case ElementType.Position:
					VPutPosition(e);
					break;

			}
		}

      protected void VPutPosition(Element e)
      {
            for (int i = 0; i < 128; i++)
            {
                sbyte p = e.position[i];
                // On playable 0x88 squares a negative code is a black piece, turned positive with
                // bit 16 set; for example -3 becomes 0x13.
                if ((i & 0x88)==0 && p < 0) board[i] = (byte)(-p | 16); else board[i] = (byte)p;
            }

            FastBoard2Pieces(e.CastlingFlags);
            enPassant = e.EnPassantField;
            movesOffset = e.MoveNum;
            // movesOffset counts half-moves, so its parity picks the side to move: 0 when even.
            player = (byte)(movesOffset & 1);
            CopyToStartArrays();
      }

		/* === Вывод записи партии === */

		/// <summary>
		/// формирует строку для хода,
		/// используется функциями вывода записи партии 
		/// на экран, в файл, в буфер обмена и т.п. 
		/// </summary>
		/// <param name="counter"> номер (индекс в MS) хода, который нужно перевести в строку </param>
		/// <param name="halfmoveNumber"> количество полуходов (очков - см. колонку PGN "Points"), 
		/// эквивалентное количеству ходов до рассматриваемого хода </param>
		/// <param name="isFirstMove"> является ли ход первым ходом ветви </param>
		public string AnnotatedMoveString(int counter, int halfmoveNumber, bool isFirstMove)
		{
			StringBuilder sb=new StringBuilder();
			// A first move at an odd half-move shows dots, e.g. 5 gives "3... ". Later odd
			// half-moves get no number.
			int moveNumber=halfmoveNumber/2+1;
			if (isFirstMove)
			{
				sb.Append(moveNumber);
				if (halfmoveNumber%2==0) sb.Append(". "); else sb.Append("... ");
			}
			else if (halfmoveNumber%2==0)
			{
				sb.Append(moveNumber);
				sb.Append(". ");
			}
			Move m=(Move)MS[counter];
			sb.Append(m.AsString);

			int nCommentCount=AntGetCommentCount(counter);

			// Сначала все элементы записи
			for (int j=0; j<nCommentCount; j++)
			{
                byte type = AntGetType(counter, j);
				if (type == 2)
					sb.Append(AntGetComment(counter, j));
			}

			// Затем глобальные комментарии
			for (int j=0; j<nCommentCount; j++)
				if (AntGetType(counter,j)==4)
				{
					sb.Append(' ');
					sb.Append(AntGetComment(counter,j));
				}

			Stack stack=new Stack();
            Interval i = new Interval();
            i.Low = 0;
            i.High = 0;

			int n=counter-1; // индекс предыдущего хода
			int nOpenings=0;
			bool intervalOpened=false;
			Move curMove;
			// Walks back through the unbroken run of bracketed lines ending right before this
			// move, counting nesting so that inner lines stay inside their outer interval.
			for (; n>=0; n--)
			{
				curMove=MS[n]; // текущий ход
				if (!intervalOpened)
				{
					if (curMove.IsClose)
					{
                        i = new Interval();
                        i.High = n;
						nOpenings++;
						intervalOpened=true;
						continue;
					}
					else break;
				}
				else
				{
					if (curMove.IsOpen)
					{
						nOpenings--;
						if (nOpenings==0)
						{
							i.Low=n;
							stack.Push(i);
							intervalOpened=false;
						}
					}
					else if (curMove.IsClose)
					{
						nOpenings++;
					}
				}
			}

            // Intervals were pushed latest first, so popping yields record order. Only depth-0
            // entries are formatted, recursively; each recursive call picks up the lines nested
            // before its own move.
            while (stack.Count > 0)
            {
                i = (Interval)stack.Pop();
                sb.Append(" (");

				int nOpenings2=0;
				int nMoveCounter=0;

                for (int j = i.Low + 1; j < i.High; j++)
                {
                    curMove = MS[j]; // текущий ход
                    if (curMove.IsOpen) nOpenings2++; else if (curMove.IsClose) nOpenings2--; else if (nOpenings2 == 0)
                    {
                        sb.Append(AnnotatedMoveString(j, halfmoveNumber + nMoveCounter, nMoveCounter == 0));
						nMoveCounter++;
                        sb.Append(" ");
                    }
                }

                // удаляем лишний последний пробел
                sb.Remove(sb.Length - 1, 1);

                sb.Append(")");
            }

			return sb.ToString();
		}

		public ElementData[] MoveElements(int level, int counter,int halfmoveNumber,bool isFirstMove)
		{
			StringBuilder sb=new StringBuilder();
			ArrayList list=new ArrayList();

			// Counter 0 is the initial position: type 5 comments, a "[...]" entry, then type 4
			// comments.
			if (counter==0)
			{
				// начальная позиция
				int nInitCommentCount=AntGetCommentCount(0);

				// выводим комментарии по InitPosition
				for (int k=0; k<nInitCommentCount; k++)
					if (AntGetType(0,k)==5)
						list.Add(new ElementData(AntGetComment(0,k)));
				list.Add(new MoveElementData("[...]",counter));
				
				// выводим глобальные комментарии
				for (int k=0; k<nInitCommentCount; k++)
					if (AntGetType(0,k)==4)
						list.Add(new ElementData(AntGetComment(0,k)));
				
				return (ElementData[])list.ToArray(typeof(ElementData));
			}

			int moveNumber=halfmoveNumber/2+1;

			Move m=(Move)MS[counter];
			if (!m.IsNull) 
			{
				if (isFirstMove)
				{
					sb.Append(moveNumber);
					if (halfmoveNumber%2==0) sb.Append("."); else sb.Append("...");
				}
				else if (halfmoveNumber%2==0)
				{
					sb.Append(moveNumber);
					sb.Append(".");
				}
			}
			sb.Append(m.AsString);

			int nCommentCount=AntGetCommentCount(counter);

			// Сначала все элементы записи
			
			int i;
			byte type;

			// Types 2 and 3 join the move text; type 5 comments come as elements before the move,
			// and type 4 after it.
			for (i=0; i<nCommentCount; i++)
			{
				type=AntGetType(counter,i);
				if (type==2 || type==3)
					sb.Append(AntGetComment(counter, i));
			}

			// выводим комментарии по InitPosition
			for (i=0; i<nCommentCount; i++)
				if (AntGetType(counter,i)==5)
					list.Add(new ElementData(AntGetComment(counter,i)));

			// добавляем информацию о ходе
			list.Add(new MoveElementData(sb.ToString(),counter));

			sb=new StringBuilder();
			
			// выводим глобальные комментарии
			for (i=0; i<nCommentCount; i++)
				if (AntGetType(counter,i)==4)
					list.Add(new ElementData(AntGetComment(counter,i)));
			

			Stack stack=new Stack();
			Interval interval=new Interval();
        			           
			int n=counter-1; // индекс предыдущего хода
			int nOpenings=0;
			bool intervalOpened=false;
			Move curMove;
			for (;n>=0;n--)
			{
				curMove=(Move)MS[n]; // текущий ход
				if (!intervalOpened)
				{
					if (curMove.IsClose)
					{
						interval=new Interval();
						interval.High=n;
						nOpenings++;
						intervalOpened=true;
						continue;
					}
					else break;
				}
				else
				{
					if (curMove.IsOpen)
					{
						nOpenings--;
						if (nOpenings==0)
						{
							interval.Low=n;
							stack.Push(interval);
							intervalOpened=false;
						}
					}
					else if (curMove.IsClose) 
					{
						nOpenings++;
					}
				}
			}

			// The lines found become one group with one array per line, in record order, each
			// built one level deeper.
			if (stack.Count>0)
			{
				VariantsElementData ved=new VariantsElementData(stack.Count);
				i=0;
				while (stack.Count>0)
				{
					interval=(Interval)stack.Pop();

					int nOpenings2=0;
					int nMoveCounter=0;
					ArrayList tmplist=new ArrayList();

					for (int j=interval.Low+1; j<interval.High; j++)
					{
						curMove=(Move)MS[j]; // текущий ход
						if (curMove.IsOpen) nOpenings2++;
						else if (curMove.IsClose) nOpenings2--;
						else if (nOpenings2==0)
						{
							tmplist.AddRange(MoveElements(level+1, j, halfmoveNumber+nMoveCounter,nMoveCounter==0));
						
							nMoveCounter++;
						}
					}
					ved.Variants[i++]=(ElementData[])tmplist.ToArray(typeof(ElementData));
				}
				list.Add(ved);
			}

			
			return (ElementData[])list.ToArray(typeof(ElementData));
		}

		public ElementData[] NotationElements()
		{
			ArrayList list=new ArrayList();
			
			// Вывод начальной позиции
			list.AddRange(MoveElements(0,0,0,true));

			// Вывод партии
			int nMove = movesOffset;

			int nOpenings = 0;

			bool isFirstMove = true;

			// Only depth-0 entries are emitted, with rising half-move counts; bracketed lines are
			// attached by MoveElements to the following move. With movesOffset 0, the second move
			// (half-move 1) shows no number.
			for (int n = 1; n < MaxCounter; n++)
			{
				Move m = (Move)MS[n];
				if (m.IsOpen) 
					nOpenings++; 
				else if (m.IsClose) 
					nOpenings--; 
				else if (nOpenings == 0)
				{
					list.AddRange(MoveElements(0, n, nMove, isFirstMove));
					isFirstMove = false;
					nMove++;
				}

			}

			return (ElementData[])list.ToArray(typeof(ElementData));
		}

		public void TranslateComments(Hashtable variants)
		{
			// Every char key found in variants is replaced by its string. A comment that changes
			// becomes type 4, so it is then shown as a separate comment.
			for (int i=0; i<=MaxCounter; i++)
			{
				int nCommentCount=AntGetCommentCount(i);
				for (int j=0; j<nCommentCount; j++)
				{
					byte type=AntGetType(i,j);
					if (type<=5)
					{
						string comment=AntGetComment(i,j);
						StringBuilder sb=new StringBuilder();
						bool used=false;
						foreach (char ch in comment)
						{
							if (variants.ContainsKey(ch))
							{
								sb.Append((string)variants[ch]);
								used=true;
							}
							else sb.Append(ch);
						}
						if (used)
						{
							AntChangeComment(i,j,sb.ToString());
							AntChangeType(i,j,4);
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// Low and High index a line's open and close markers; its entries lie strictly between
		/// them.
		/// </summary>
		private struct Interval
		{
			public int Low;
			public int High;
		}
	}
}
