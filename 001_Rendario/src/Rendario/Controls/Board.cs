using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Rendario.Chess.Gamer;

namespace Rendario.Controls
{
	/// <summary>
	/// Шахматная доска
	/// </summary>
	public class Board : Control
	{
		/// <summary>
		/// Команда клавиатурной доски
		/// </summary>
		public enum SelectCommand
		{
			/// <summary>
			/// Убрать всю подсветку
			/// </summary>
			DeselectFiles,
			/// <summary>
			/// Выделить вертикаль (data - её номер)
			/// </summary>
			SelectFile
		}
		/// <summary>
		/// Обработчик события о выделении вертикали на доске с клавиатуры
		/// </summary>
		public delegate void SelectCoordinateHandler(SelectCommand cmd, int data);

		/// <summary>
		/// Отступ
		/// </summary>
		private const int indent = 9;

		/// <summary>
		/// Значение клетки вне доски
		/// </summary>
		private const byte badCell = 136;

		/// <summary>
		/// Буфер для вывода доски
		/// </summary>
		private Bitmap buffer;

		/// <summary>
		/// Второй буфер для вывода доски и подсветки
		/// </summary>
		private Bitmap buffer2;

		/// <summary>
		/// Размер клетки
		/// </summary>
		private int cellSize;

		/// <summary>
		///  Размер фигуры
		/// </summary>
		private int pcsSize;

		/// <summary>
		/// Размер вывода 
		/// </summary>
		private int brdSize;

		/// <summary>
		/// Клетки на доске: светлая и тёмная
		/// </summary>
		private Bitmap brdBitmap;

		/// <summary> 
		/// Фигуры на доске
		/// </summary>
		private Bitmap pcsBitmap;

		/// <summary>
		/// Вывод прозрачных изображений
		/// </summary>
		private ImageAttributes imgAttr;

		/// <summary>
		/// Описатели прямоугольников на доске
		/// (вначале светлый, потом тёмный квадрат)
		/// </summary>
		private Rectangle[] brdRect;

		/// <summary>
		/// Описатели прямоугольников с фигурками в pcs.bmp
		/// </summary>
		private Rectangle[] pcsRect;

		/// <summary>
		/// Подсветка на доске
		/// </summary>
		private byte[] highlightedCells;

		private Marker[] markers;

		/// <summary>
		/// Заблокирована ли доска (для фигур)
		/// </summary>
		private bool locked;

		/// <summary>
		/// Перевернута ли доска
		/// </summary>
		private bool invert;

		/// <summary>
		/// Показывать ли подсветку возможных ходов
		/// </summary>
		private bool showHighlighted;

		/// <summary>
		/// Разрешается ли выбрать фигуру в заблокированном состоянии
		/// (заранее, пока ходит соперник)
		/// </summary>
		private bool allowPreselect;

		/// <summary>
		/// Внутренняя позиция, по которой будет сгенерирован вывод
		/// (и возможен ввод хода)
		/// </summary>
		private Rules pos;

		/// <summary>
		/// Выделенная клетка доски
		/// </summary>
		private byte selectedCell = badCell;

		/// <summary>
		/// Ячейка доски, на которой находится указатель мыши
		/// </summary>
		private byte hoverCell = badCell;

		/// <summary>
		/// Ячейка доски, на которой показывается пульсация
		/// </summary>
		private byte blinkCell = badCell;

		/// <summary>
		/// Количество зажиганий и гасений
		/// </summary>
		private int blinkCount;
		/// <summary>
		/// Таймер, вызывающий эффект пульсации
		/// </summary>
		private Timer blinkTimer;

		private int animatePosition = -1;
		private Move animateMove;
		private Timer animateTimer;
		private int animateInc = 1;
		private bool animateMoveHighlight;
		private Marker highlightMarker;

		/// <summary>
		/// Режим вывода на доску, в зависимости от этого будет происходить 
		/// обработка событий мыши и отрисовка
		/// </summary>
		private enum BoardMode
		{
			/// <summary>
			/// доска
			/// </summary>
			Board,
			/// <summary>
			/// Выбор фигуры для превращения
			/// </summary>
			Promotion
		}
		private BoardMode mode;

		private Move promotionMove;
		private Rectangle promoRect;

		public int keySelectedFile = -1;

		private static Pen blackPen = new Pen(Color.Black);
		private static Pen selectPen = new Pen(Color.Blue);
		private static Pen hoverPen = new Pen(Color.Gray);
		private static Pen highlightPen = new Pen(Color.Green);
		private static Brush backBrush = new SolidBrush(Color.Silver);
		/// <summary>
		/// Конструктор
		/// </summary>
		public Board(string brdBitmapStr, string pcsBitmapStr)
		{
			// Рендерить позицию, если указан путь к изображениям
			pos = new Rules();

			// Images are loaded before the timers exist. A board image without a pieces image
			// draws nothing, because RenderPosition returns early until both are loaded.
			LoadBrd(brdBitmapStr);
			LoadPcs(pcsBitmapStr);

			// Таймер для мигания
			blinkTimer = new Timer();
			blinkTimer.Interval = 300;
			blinkTimer.Tick += new EventHandler(BlinkTimerTick);

			// Таймер для анимации
			animateTimer = new Timer();
			animateTimer.Interval = 100;
			animateTimer.Tick += new EventHandler(AnimateTimerTick);

			mode = BoardMode.Board;

			locked = false;
			// Параметры
			invert = false;
			showHighlighted = true;
			allowPreselect = false;
		}

		/// <summary>
		/// Внутренняя позиция, по которой будет сгенерирован вывод
		/// (и возможен ввод хода)
		/// </summary>
		public Rules Position
		{
			get { return pos; }
			set
			{
				// Completes any pending animated move on the old position before it is replaced.
				// MoveAnimated therefore fires while Position still returns the previous object.
				ForceAnimation();
				pos = value;
				// Also drops a pending promotion choice, since promotionMove belongs to the old
				// position.
				mode = BoardMode.Board;

				highlightedCells = null;
				selectedCell = badCell;
				highlightMarker = null;

				RedrawAll();
			}
		}

		public Marker[] Markers
		{
			get { return markers; }
			set
			{
				// Compared by reference, so changing items inside the same array does not redraw.
				// Assign a new array to trigger a redraw.
				if (value == markers)
					return;
				markers = value;
				RedrawCells();
			}
		}

		/// <summary>
		/// Заблокирована ли доска (для фигур)
		/// </summary>
		public bool Locked
		{
			get { return locked; }
			set
			{
				locked = value;
				// Only locking clears the selection. Unlocking keeps whatever was preselected.
				if (locked)
					Deselect();
			}
		}

		/// <summary>
		/// Перевернута ли доска
		/// </summary>
		public bool InvertBoard
		{
			get { return invert; }
			set
			{
				// проверка на true/false, чтобы не стиралась анимация
				// при ручном перевороте доски.
				if (invert != value)
				{
					invert = value;
					RedrawAll();
				}
				invert = value;
			}
		}

		/// <summary>
		/// Показывать ли подсветку возможных ходов
		/// </summary>
		public bool ShowHighlighted
		{
			get { return showHighlighted; }
			set
			{
				// проверка на true/false, чтобы не стиралась анимация
				if (showHighlighted != value)
				{
					showHighlighted = value;
					RedrawAll();
				}
				showHighlighted = value;
			}
		}

		/// <summary>
		/// Разрешается ли выбрать фигуру в заблокированном состоянии
		/// (заранее, пока ходит соперник)
		/// </summary>
		public bool AllowPreselect
		{
			get { return allowPreselect; }
			set
			{
				allowPreselect = value;
			}
		}

		/// <summary>
		/// Обработчик окончания мигания доски
		/// </summary>
		public event EventHandler BlinkEnded;

		/// <summary>
		/// Обработчик хода, сделанного на доске
		/// </summary>
		public event MoveMadeEventHandler MoveMade;

		/// <summary>
		/// Обработчик окончания анимации хода
		/// </summary>
		public event MoveMadeEventHandler MoveAnimated;

		#region Методы отрисовки Control-а
		/// <summary>
		/// Отрисовка вывода, образованного в CheckGraphics в buffer
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			// Для отрисовки подсветки
			if (buffer2 != null)
				g.DrawImage(buffer2, 0, 0);

			// выбор фигуры
			if (mode == BoardMode.Promotion)
			{
				// диалог для выбора фигуры для превращения делается
				// на фоне доски, без появления окна

				int width = 4 * cellSize + 18;
				// The dialog is the four cells plus an indent on each side. For example, cellSize
				// 40 gives 178 x 58.
				int height = cellSize + 18;
				// promoRect is recomputed on every paint, and OnMouseUp hit-tests against the last
				// painted value.
				promoRect = new Rectangle((Width - width) / 2, (Height - height) / 2, width, height);

				g.FillRectangle(backBrush, promoRect);
				g.DrawRectangle(blackPen, promoRect);

				// отображаем 4 квадрата, составляющие диалог
				for (int i = 0; i < 4; i++)
				{
					int x = promoRect.Left + indent + cellSize * i;
					int y = promoRect.Top + indent;
					// клетки
					g.DrawImage(brdBitmap, x, y, brdRect[i % 2], GraphicsUnit.Pixel);
					// фигуры
					int pcsIndex = 2 + i + pos.Player * 16;
					g.DrawImage(
						pcsBitmap,
						new Rectangle(x, y, pcsSize, pcsSize),
						pcsRect[pcsIndex].Left, pcsRect[pcsIndex].Top, pcsSize, pcsSize,
						GraphicsUnit.Pixel,
						imgAttr);
				}
				// обводка 4 клеток выбора фигуры 
				g.DrawRectangle(blackPen, promoRect.Left + indent, promoRect.Top + indent, 4 * cellSize, cellSize);

			} // конец обработки диалога
		}

		/// <summary>
		/// Отрисовка фона (шаблонный)
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Для Rendario.Controls.Board отрисовка фона пустая,
			// чтобы не было моргания.
		}
		#endregion Методы отрисовки Control-а

		#region Обработка клавиатуры (выбор клетки цифрами вертикали и горизонтали)
		public event SelectCoordinateHandler CoordinateSelected;

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Local pos shadows the position field. Only the top-row digit keys are recognised.
			int pos = -1;
			switch (e.KeyCode)
			{
				case Keys.D1: pos = 1; break;
				case Keys.D2: pos = 2; break;
				case Keys.D3: pos = 3; break;
				case Keys.D4: pos = 4; break;
				case Keys.D5: pos = 5; break;
				case Keys.D6: pos = 6; break;
				case Keys.D7: pos = 7; break;
				case Keys.D8: pos = 8; break;
			}
			// Any other key cancels a half-entered coordinate.
			if (pos == -1)
			{
				keySelectedFile = -1;
				if (CoordinateSelected != null)
					CoordinateSelected(SelectCommand.DeselectFiles, 0);
			}
			else if (keySelectedFile == -1)
			{
				keySelectedFile = pos;
				if (CoordinateSelected != null)
					CoordinateSelected(SelectCommand.SelectFile, keySelectedFile);
			}
			else
			{
				int p1 = keySelectedFile;
				int p2 = pos;
				if (InvertBoard)
				{
					p1 = 9 - p1;
					p2 = 9 - p2;
				}
				// The first digit is the file and the second the rank. The synthetic click lands
				// one pixel inside that cell. The 9 - p mirroring above cancels the mirroring in
				// PointToByte. For example, keys 5 then 2 give column 4, row 1, cell 1*16+4 = 20.
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 0, 1 + (p1 - 1) * cellSize, 1 + (8 - p2) * cellSize, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 0, 1 + (p1 - 1) * cellSize, 1 + (8 - p2) * cellSize, 0));

				keySelectedFile = -1;
				if (CoordinateSelected != null)
					CoordinateSelected(SelectCommand.DeselectFiles, 0);
			}
		}
		#endregion Обработка клавиатуры

		#region Методы обработки положения мыши
		/// <summary>
		/// Обработка нажатия левой кнопки мыши на доске
		/// или активизация диалога для превращения
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (mode == BoardMode.Promotion)
				return;

			// Pressing only moves the hover frame. Selecting and moving happen on release.
			byte cell = PointToByte(e.X, e.Y);
			SetHoverCell(cell);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (mode == BoardMode.Promotion)
				return;

			byte cell = PointToByte(e.X, e.Y);
			// The hover frame follows the pointer only while the left button is held.
			if (e.Button == MouseButtons.Left)
				SetHoverCell(cell);
			else
				SetHoverCell(badCell);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (locked)
			{
				// While locked, a click never makes a move. With preselect it may only mark a cell
				// accepted by TryToSelectOpponent, without move highlights.
				if (allowPreselect)
				{
					SetHoverCell(badCell);
					byte selectedCell = PointToByte(e.X, e.Y);
					if (selectedCell != badCell)
						if (pos.TryToSelectOpponent(selectedCell))
						{
							this.selectedCell = selectedCell;
							RedrawCells();
						}
				}
				return;
			}
			// Clicks are ignored while a move is sliding, because the position does not yet
			// contain that move.
			if (animateTimer.Enabled)
				return;

			// если был выбор фигуры для превращения
			if (mode == BoardMode.Promotion)
			{
				if (e.X < promoRect.Left + indent || e.X > promoRect.Right - indent)
					return;
				if (e.Y < promoRect.Top + indent || e.Y > promoRect.Bottom - indent)
					return;
				int selectedSquare = (e.X - (promoRect.Left + indent)) / cellSize;
				// A click on the right inner edge yields 4, so this range check is still needed.
				if ((selectedSquare < 0) || (selectedSquare > 3))
					return;

				// Clears the low three bits and stores type 2..5. Dialog square i therefore
				// matches the piece drawn with pcsRect index 2 + i.
				promotionMove.EPiece &= 0xF8;
				promotionMove.EPiece |= (byte)(2 + selectedSquare);

				mode = BoardMode.Board;
				PerformMove(promotionMove);
				return;
			}

			SetHoverCell(badCell);
			byte cell = PointToByte(e.X, e.Y);

			if (cell == badCell)
				return;

			// Clicking another selectable piece switches the selection instead of being treated as
			// a target.
			bool selected = pos.TryToSelect(cell);
			if (selected)
			{
				highlightedCells = pos.GenerateMoves(cell);
				selectedCell = cell;
				RedrawCells();
			}
			else
			{
				byte src_cell = selectedCell;
				// The old selection is re-validated, since the position may have changed since it
				// was made.
				if (src_cell != badCell && pos.TryToSelect(src_cell))
				{
					byte[] destCell = pos.GenerateMoves(src_cell);
					bool ok = false;
					for (int i = 0; i < destCell.Length; i++)
						if (cell == destCell[i])
						{
							ok = true;
							break;
						}
					if (!ok)
						return;

					Move mv = pos.SquaresToMove(src_cell, cell);
					if (mv.FPromotion)
					{
						// The move is held until a piece is chosen. Promotion mode blocks mouse
						// down and move events meanwhile.
						promotionMove = mv;
						mode = BoardMode.Promotion;
						Invalidate();
						return;
					}
					PerformMove(mv);
				}
			}
		}
		#endregion

		#region Действия с ходом
		private void PerformMove(Move mv)
		{
			// анимация предшествующего хода происходит мновенно
			ForceAnimation();
			highlightMarker = null;

			// Flags are formed on the position before the move and mate flags after it. Both write
			// into mv, so MoveMade receives them.
			pos.FormSourceFlags(ref mv);
			pos.MakeMove(mv);
			pos.FormMateFlags(ref mv);

			// смена цвета
			pos.TurnColor();

			RenderPosition();

			// Deselect copies buffer into buffer2, so RenderPosition must run before it.
			Deselect();
			OnMoveMade(mv);
		}
		#endregion

		#region Управление наведённой мышкой ячейкой
		private void SetHoverCell(byte cell)
		{
			if (hoverCell == cell)
				return;

			hoverCell = cell;
			RedrawCells();
		}
		#endregion

		#region Доступ к битмапам с клетками и фигурами
		/// <summary>
		/// Загрузка/изменение изображения для клеток
		/// </summary>
		public void LoadBrd(string brdBitmapStr)
		{
			// Checked before disposing anything, so on failure the previous image and sizes stay
			// in use.
			if (!System.IO.File.Exists(brdBitmapStr))
				throw new ArgumentException("ChessGraphics::LoadBrd : File " + brdBitmapStr + " doesn't exist.");

			if (brdBitmap != null)
				brdBitmap.Dispose();
			this.brdBitmap = new Bitmap(brdBitmapStr);

			// The board image holds one light and one dark square side by side, each as wide as
			// the image is tall.
			cellSize = brdBitmap.Height;

			// One-pixel border on each side. For example, cellSize 40 gives a 322 x 322 control.
			brdSize = cellSize * 8 + 2;
			this.Size = new Size(brdSize, brdSize);

			if (buffer != null)
				buffer.Dispose();
			buffer = new Bitmap(brdSize, brdSize);

			if (buffer2 != null)
				buffer2.Dispose();
			buffer2 = new Bitmap(brdSize, brdSize);
			FillBrdRects();

			RedrawAll();
		}

		/// <summary>
		/// Загрузка/изменение изображения для фигур 
		/// </summary>
		public void LoadPcs(string pcsBitmapStr)
		{
			if (!System.IO.File.Exists(pcsBitmapStr))
				throw new ArgumentException("ChessGraphics::LoadPcs : File " + pcsBitmapStr + " doesn't exist.");

			if (pcsBitmap != null)
				pcsBitmap.Dispose();
			this.pcsBitmap = new Bitmap(pcsBitmapStr);

			pcsSize = pcsBitmap.Height;

			// Если цвет, не равный белому, не указать как прозрачный, то в качестве фона вывода 
			// будет комбинация белого и выделенного цвета
			if (imgAttr != null)
				imgAttr.Dispose();
			imgAttr = new ImageAttributes();
			// Low and high keys are equal, so only the exact colour of the top-left pixel becomes
			// transparent.
			imgAttr.SetColorKey(pcsBitmap.GetPixel(0, 0), pcsBitmap.GetPixel(0, 0));

			FillPcsRects();
			RedrawAll();
		}
		#endregion

		#region Заполнение Rectangles по созданным битмапам
		private void FillBrdRects()
		{
			brdRect = new Rectangle[2];
			brdRect[0] = new Rectangle(0, 0, cellSize, cellSize);
			brdRect[1] = new Rectangle(0, 0, cellSize, cellSize);
			brdRect[1].Offset(cellSize, 0);
		}

		private void FillPcsRects()
		{
			// Index equals the piece code. Codes 1..6 map to image columns 0..5 and codes 17..22
			// to columns 7..12. Column 6 and all other indices stay empty.
			pcsRect = new Rectangle[24];
			for (int col = 0; col < 6; col++)
			{
				pcsRect[1 + col] = new Rectangle(pcsSize * col, 0, pcsSize, pcsSize);
				pcsRect[17 + col] = new Rectangle(pcsSize * (col + 7), 0, pcsSize, pcsSize);
			}
		}
		#endregion

		#region Перегруженные методы для очистки памяти после использования фигур
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (brdBitmap != null)
					brdBitmap.Dispose();
				if (pcsBitmap != null)
					pcsBitmap.Dispose();
				if (imgAttr != null)
					imgAttr.Dispose();
				if (buffer != null)
					buffer.Dispose();
				if (buffer2 != null)
					buffer2.Dispose();
				if (blinkTimer != null)
				{
					// Timers are stopped before disposal so no Tick runs on disposed buffers.
					blinkTimer.Enabled = false;
					blinkTimer.Dispose();
				}
				if (animateTimer != null)
				{
					animateTimer.Enabled = false;
					animateTimer.Dispose();
				}
				brdBitmap = null;
				pcsBitmap = null;
				buffer = null;
				buffer2 = null;
				blinkTimer = null;
				animateTimer = null;
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Отрисовка в буфер вывода
		private void RenderPosition()
		{
			if (null == pos)
				return;

			// Рендерить позицию, если указан путь к изображениям
			if (brdBitmap == null || pcsBitmap == null)
				return;
			if (buffer == null)
				return;

			byte[] board = pos.Board;

			Graphics g = Graphics.FromImage(buffer);

			// Сдвиг, чтобы смещать фигуру по центру клетки
			int shift = (cellSize - pcsSize) / 2;
			for (int nRow = 7; nRow >= 0; nRow--)
			{
				for (int nCol = 0; nCol < 8; nCol++)
				{
					int cell = Utils.ColRowToByte(nCol, nRow, invert);

					int pcs = board[cell];
					int x = nCol * cellSize + 1;
					int y = (7 - nRow) * cellSize + 1;

					// Alternates square colours. Column 0, row 0 gives index 1, the second (dark)
					// square.
					int pix = (nCol + nRow + 1) % 2;
					g.DrawImage(brdBitmap, x, y, brdRect[pix], GraphicsUnit.Pixel);

					if (pcs > 0)
					{
						// Odd blinkCount values hide the blinking piece while the blink timer
						// runs.
						bool render = cell != blinkCell || !blinkTimer.Enabled || !(blinkCount % 2 == 1);

						// During animation the move is not yet in pos, so the moving piece still
						// sits on OldPos. It is skipped here and drawn at its interpolated place
						// after the loop, on top of the target square.
						if (animatePosition == -1 || cell != animateMove.OldPos)
						{
							if (render)
								g.DrawImage(
									pcsBitmap,
									new Rectangle(x + shift, y + shift, pcsSize, pcsSize),
									pcsRect[pcs].Left, pcsRect[pcs].Top, pcsSize, pcsSize,
									GraphicsUnit.Pixel,
									imgAttr);
						}
					}
				}
			}

			// Если есть анимация, обрабатываем
			if (animatePosition != -1)
			{
				byte cell = animateMove.OldPos;
				Point pt = Utils.ByteToColRow(cell, invert);
				int pcs = board[cell];
				// Координаты прыгающей фигурки в битмапе
				int x = pt.X * cellSize + 1;
				int y = (7 - pt.Y) * cellSize + 1;

				// А теперь координаты куда скакать
				pt = Utils.ByteToColRow(animateMove.NewPos, invert);
				int x1 = pt.X * cellSize + 1;
				int y1 = (7 - pt.Y) * cellSize + 1;

				// Смещения X, Y
				double nx = (x1 - x);
				double ny = (y1 - y);

				// Расстояние проскоченного..
				nx *= (animatePosition / 100.0);
				ny *= (animatePosition / 100.0);

				int newX = (int)(x + nx);
				int newY = (int)(y + ny);

				bool render = cell != blinkCell || !blinkTimer.Enabled || !(blinkCount % 2 == 1);
				if (render)
					g.DrawImage(
						pcsBitmap,
						new Rectangle(newX + shift, newY + shift, pcsSize, pcsSize),
						pcsRect[pcs].Left, pcsRect[pcs].Top, pcsSize, pcsSize,
						GraphicsUnit.Pixel,
						imgAttr);
			}
			// Обвести весь вывод тонкой линией
			g.DrawRectangle(blackPen, 0, 0, brdSize - 1, brdSize - 1);
			g.Dispose();
		}
		#endregion
		#region Отрисовка в буфер подсветки
		private void RenderCells()
		{
			Graphics g = Graphics.FromImage(buffer2);

			// Копируем готовый буфер
			g.DrawImage(buffer, 0, 0);
			// рисуем курсор, выделение и подсветку
			DrawCells(g);
			g.Dispose();
		}

		private void DrawMarkers(Graphics g)
		{
			if (markers != null)
			{
				foreach (Marker m in markers)
				{
					if (m is CellMarker)
						m.Render(g, 0, 0, cellSize, invert);
				}
				foreach (Marker m in markers)
				{
					if (m is LineMarker)
						m.Render(g, 0, 0, cellSize, invert);
				}
			}
			if (highlightMarker != null)
				highlightMarker.Render(g, 0, 0, cellSize, invert);
		}

		private void DrawCells(Graphics g)
		{
			DrawMarkers(g);
			// Hover is drawn last so its frame stays visible over selection and move highlights.
			if (selectedCell != badCell)
				DrawFrame(g, selectedCell, selectPen);
			if (showHighlighted && (highlightedCells != null))
				foreach (byte cell in highlightedCells)
					DrawFrame(g, cell, highlightPen);
			if (hoverCell != badCell)
				DrawFrame(g, hoverCell, hoverPen);
		}

		/// <summary>
		/// Нарисовать рамочку вокруг клетки
		/// </summary>
		private void DrawFrame(Graphics g, byte cell, Pen pen)
		{
			int nx, ny;
			Point pt = Utils.ByteToColRow(cell, invert);
			nx = pt.X * cellSize;
			ny = (7 - pt.Y) * cellSize;

			// Two nested rectangles form a two-pixel frame inside the cell, shifted by the
			// one-pixel border.
			g.DrawRectangle(pen, nx + 1, ny + 1, cellSize - 1, cellSize - 1);
			g.DrawRectangle(pen, nx + 2, ny + 2, cellSize - 3, cellSize - 3);
		}
		#endregion
		#region Преобразования
		private byte PointToByte(int x, int y)
		{
			int nCol, nRow;
			if (!invert)
			{
				nCol = x / cellSize;
				nRow = 7 - y / cellSize;
			}
			else
			{
				nCol = 7 - x / cellSize;
				nRow = y / cellSize;
			}
			if ((nCol < 0) || (nCol > 7) || (nRow < 0) || (nRow > 7))
				return badCell;

			// Rows are 16 apart, so valid cells never reach badCell (136 = 8*16 + 8).
			return (byte)(nRow * 16 + nCol);
		}
		private byte PointToByte(Point pt)
		{
			return PointToByte(pt.X, pt.Y);
		}
		#endregion
		#region Обработчики таймеров, реализующие эффекты подсветки (моргание и анимация)

		private void BlinkTimerTick(object sender, EventArgs e)
		{
			if (blinkCount > 0)
			{
				// Starting from 6, the piece is hidden at 5, 3 and 1. The seventh 300 ms tick ends
				// the blink.
				blinkCount--;
				RenderPosition();
				RenderCells();
				Invalidate();
			}
			else
			{
				blinkCell = badCell;
				blinkTimer.Enabled = false;
				OnBlinkEnded();
			}
		}

		private void AnimateTimerTick(object sender, EventArgs e)
		{
			// A null move skips interpolation and is finalised on the first tick.
			if (animatePosition < 100 && !animateMove.IsNull)
			{
				animatePosition += animateInc;
				if (animatePosition > 100)
					animatePosition = 100;

				RenderPosition();
				RenderCells();
				Invalidate();
			}
			else
			{
				// Only now does the animated move enter the position.
				pos.MakeMove(animateMove);
				pos.TurnColor();

				animatePosition = -1;
				animateTimer.Enabled = false;

				if (this.animateMoveHighlight && !animateMove.IsNull)
				{
					highlightMarker = new LineMarker(LineMarkerType.Solid2,
						MarkerColor.Yellow, animateMove.OldPos, animateMove.NewPos);
				}
				animateMoveHighlight = false;

				RenderPosition();
				RenderCells();
				Invalidate();
				OnMoveAnimated(animateMove);
			}
		}
		#endregion
		#region События класса
		/// <summary>
		/// Возбудить событие окончания пульсации поля
		/// </summary>
		protected virtual void OnBlinkEnded()
		{
			if (BlinkEnded != null)
				BlinkEnded(this, EventArgs.Empty);
		}

		/// <summary>
		/// Возбудить событие хода, сделанного на доске
		/// </summary>
		protected virtual void OnMoveMade(Move mv)
		{
			if (MoveMade != null)
				MoveMade(this, new MoveMadeEventArgs(mv));
		}

		/// <summary>
		/// Возбудить событие окончания воспроизведения анимации
		/// </summary>
		protected virtual void OnMoveAnimated(Move mv)
		{
			if (MoveAnimated != null)
				MoveAnimated(this, new MoveMadeEventArgs(mv));
		}
		#endregion

		#region Методы перерисовки доски
		/// <summary>
		/// Перерисовать подсветку
		/// </summary>
		private void RedrawCells()
		{
			// Перерисовываем подсветку
			RenderCells();

			Invalidate();
		}

		/// <summary>
		/// Перерисовать доску и подсветку
		/// </summary>
		private void RedrawAll()
		{
			// Перерисовываем доску
			RenderPosition();
			// Перерисовываем подсветку
			RenderCells();

			Invalidate();
		}
		#endregion
		#region Методы для вызова из вне
		/// <summary>
		/// Деселект доски
		/// </summary>
		public void Deselect()
		{
			highlightedCells = null;
			selectedCell = badCell;

			RedrawCells();
		}

		/// <summary>
		/// Мигает указанной клеткой доски
		/// </summary>
		public void BlinkCell(byte cell)
		{
			highlightMarker = null;
			// Если уже идёт затухание, выйти
			if (blinkTimer.Enabled)
				return;
			if (cell == badCell)
				return;

			// Если же состояние покоя, то запускаем Timer
			blinkCell = cell;
			// Must be even so the piece ends up visible.
			blinkCount = 6;

			blinkTimer.Enabled = true;
		}

		public void AnimateMove(Move mv)
		{
			AnimateMove(mv, false);
		}

		/// <summary>
		/// Анимировать ход на доске
		/// </summary>
		public void AnimateMove(Move mv, bool highlight)
		{
			// Может быть уже было анимирование собственного хода
			ForceAnimation();

			// удаление подсветки на доске и выбора фигуры - поскольку
			// разрешается делать ход в ее режиме
			if (!allowPreselect)
				Deselect();

			highlightMarker = null;

			this.animateMoveHighlight = highlight;
			this.animateMove = mv;

			animatePosition = 0;

			Point pt1 = Utils.ByteToColRow(mv.OldPos),
				pt2 = Utils.ByteToColRow(mv.NewPos);
			// Distance in cells, which orientation does not affect. The step of 40 / n percent
			// keeps speed near 0.4 cells per 100 ms tick. For example, one square gives 40 (3
			// ticks) and a knight move gives 17.
			double n = Math.Sqrt((pt1.X - pt2.X) * (pt1.X - pt2.X) + (pt1.Y - pt2.Y) * (pt1.Y - pt2.Y));
			animateInc = (int)(40 / n);

			animateTimer.Enabled = true;
		}

		public void MakeMove(Move mv)
		{
			MakeMove(mv, false);
		}
		/// <summary>
		/// Сделать ход на доске
		/// </summary>
		public void MakeMove(Move mv, bool highlight)
		{
			ForceAnimation();

			pos.MakeMove(mv);
			pos.TurnColor();

			// подсветка 
			if (highlight && !mv.IsNull)
			{
				highlightMarker = new LineMarker(LineMarkerType.Solid2,
					MarkerColor.Yellow, mv.OldPos, mv.NewPos);
			}

			// удаление подсветки ходов и выбранной фигуры
			if (!allowPreselect)
				Deselect();

			RenderPosition();
			RenderCells();
			Invalidate();
			// Fired even without animation, so listeners handle both paths the same way.
			OnMoveAnimated(mv);
		}

		/// <summary>
		/// Если есть анимация, заставить ее закончиться.
		/// Нужно вызывать перед каждым действием с позицией на доске.
		/// </summary>
		private void ForceAnimation()
		{
			if (animateTimer.Enabled)
			{
				if (!animateMove.IsNull)
				{
					pos.MakeMove(animateMove);
					pos.TurnColor();

					animatePosition = -1;
					animateTimer.Enabled = false;

					if (this.animateMoveHighlight && !animateMove.IsNull)
					{
						highlightMarker = new LineMarker(LineMarkerType.Solid2,
							MarkerColor.Yellow, animateMove.OldPos, animateMove.NewPos);
					}
					animateMoveHighlight = false;

					OnMoveAnimated(animateMove);
				}
			}
		}
		#endregion Методы для вызова из вне
	}
}
