/*
 * Shows a fixed 7-by-2 palette of board squares with piece images and lets the user pick one cell,
 * reported as a byte code through Selected. PrepareBackground composes the images once into
 * buffer; RedrawCells copies buffer into buffer2 and adds the selection and hover frames; OnPaint
 * only draws buffer2. LoadBrd must run before LoadPcs, because it sizes the control and creates
 * both buffers that RedrawCells draws into.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace Rendario.Controls
{
	/// <summary>
	/// Содержит коды различных клеточек. См. публичные константы.
	/// </summary>
	public class BoardSelector : Control
	{ 
		/// <summary>
		/// Static pens shared by all instances: black for the border, red for the chosen cell, grey
		/// for the cell under a pressed button.
		/// </summary>
		private static Pen blackPen = new Pen(Color.Black);
		private static Pen selectPen = new Pen(Color.Red);
		private static Pen hoverPen = new Pen(Color.Gray);
		
		// для отрисовки. носит временный характер. перед записью и после чтения
		// уничтожается и только в момент рисовки существует
		private Bitmap buffer;
		// аналог на экране
		private Bitmap buffer2;
		// размер одной клеточки
		private int cellSize;
		private int pcsSize;		// размера фигуры
		// битмап доски
		Bitmap brdBitmap;
		// битмап фигурок
		Bitmap pcsBitmap;
		// артибуты для рисования фигур
		ImageAttributes imgAttr;

		// массив прямоугольников для рисования поля
		Rectangle[] brdRect;
		// -- \\ -- для рисования фигур
		Rectangle[] pcsRect;

		public const byte Arrow = 0;
		public const byte Eraser = 16;

		// текущая выбранная
		private Point selectedCell = new Point(0, 0);
		// наведённая ячейка
		private Point hoverCell = new Point(-1, -1);
		public BoardSelector(string brdBitmapStr, string pcsBitmapStr)
		{
			// загружаем битмапы и заполняем rect'ы
			LoadBrd(brdBitmapStr);
			LoadPcs(pcsBitmapStr);
			

			// рисуем поле с фигурами
			PrepareBackground();

			RedrawCells();
		}

		// перекрытия
		protected override void OnPaint(PaintEventArgs e)
		{			
			Graphics g = e.Graphics;
			// если что-то есть - копируем в видимый париметр
			if (buffer2 != null)
			{
				g.DrawImage(buffer2, 0, 0);
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e) { }

		// преобразование x и y в координаты ячейки поля
		// если вышел за пределы, то возвращает -1, -1
		private Point XYToPoint(int x, int y) 
		{
			// The border pixel on the right and bottom and anything outside map to (-1, -1), which
			// callers treat as no cell.
			if (x < 0 || y < 0 || 
				x >= Width - 1 || y >= Height - 1) 
				return new Point(-1, -1);
			// Subtracting 1 skips the left and top border; with cellSize 40, x = 41 gives column
			// 1, and x = 0 still gives column 0 because integer division truncates toward zero.
			return new Point((x-1) / cellSize, (y-1) / cellSize);
		}

		// обработчик мыши
		protected override void OnMouseDown(MouseEventArgs e)
		{
			SetHoverCell(XYToPoint(e.X, e.Y));
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{   
			// Hover follows the pointer only while the left button is held; any other move clears
			// it.
			if (e.Button == MouseButtons.Left)
			{
				SetHoverCell(XYToPoint(e.X, e.Y));
			} 
			else 
			{
				SetHoverCell(new Point(-1, -1));
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// Release clears the hover frame and moves the selection only when it lands on a cell;
			// releasing outside keeps the previous selection.
			hoverCell = new Point(-1, -1);
			Point cell = XYToPoint(e.X, e.Y);
			if (cell.X >= 0)
			{
				selectedCell = cell;
			}
			RedrawCells();
		}

		private void SetHoverCell(Point cell)
		{	
			if (hoverCell == cell) return;
			hoverCell = cell;
			RedrawCells();
		}

		
        /// <summary>
        /// The left column gives Arrow (top) or Eraser (bottom), top-row column X gives X (1 to 6),
        /// and bottom-row column X gives X + 16 (17 to 22); for example, cell (3, 1) gives 19.
        /// </summary>
        public byte Selected
		{	
			get 
			{
				if (selectedCell.X < 0) return 0xFF;
				if (selectedCell.X == 0) 
				{
					if (selectedCell.Y == 0) return Arrow;
					return Eraser;
				} 
				
				if (selectedCell.Y == 0) 
				{
					return (byte)selectedCell.X;
				}
				return (byte)(selectedCell.X + 16);
			}
		}


		public void LoadBrd(string brdBitmapStr)
		{
			if (!File.Exists(brdBitmapStr))
			{
				throw new ArgumentException
					("ChessGraphics::LoadBrd : File " + 
					brdBitmapStr + " doesn't exist.");
			}
			if (brdBitmap != null) brdBitmap.Dispose();
			brdBitmap = new Bitmap(brdBitmapStr);
			cellSize = brdBitmap.Height;
			// 7 columns by 2 rows of cells plus a 1-pixel border on each side; with cellSize 40
			// the control becomes 282 by 82.
			Size = new Size(cellSize * 7 + 2, cellSize * 2 + 2);
			// пересоздать буфера, ибо размер изменился
			if (buffer != null) buffer.Dispose();
			buffer = new Bitmap(Size.Width, Size.Height);
			if (buffer2 != null) buffer2.Dispose();
			buffer2 = new Bitmap(Size.Width, Size.Height);
			FillBrdRects();
			// перерисовать запросто
			PrepareBackground();

			RedrawCells();
		}

		public void LoadPcs(string pcsBitmapStr)
		{
			if (!File.Exists(pcsBitmapStr))
			{
				throw new ArgumentException
					("ChessGraphics::LoadPcs : File " + 
					pcsBitmapStr + " doesn't exist.");
			}
			if (pcsBitmap != null) pcsBitmap.Dispose();
			pcsBitmap = new Bitmap(pcsBitmapStr);
			pcsSize = pcsBitmap.Height;

			// формируем аттрибуты
			if (imgAttr != null) imgAttr.Dispose();
			imgAttr = new ImageAttributes();
			// Using the same colour as the low and high key makes exactly the colour of the
			// strip's top-left pixel transparent when pieces are drawn.
			imgAttr.SetColorKey(pcsBitmap.GetPixel(0, 0), 
				pcsBitmap.GetPixel(0, 0));

			FillPcsRects();
			// перерисовать доску
			PrepareBackground();

			RedrawCells();
		}

		// заполняет rect'ы клеток
		private void FillBrdRects()
		{
			brdRect = new Rectangle[2];
			brdRect[0] = new Rectangle(0, 0, cellSize, cellSize);
			brdRect[1] = new Rectangle(0, 0, cellSize, cellSize);
			brdRect[1].Offset(cellSize, 0);
		}

		private void FillPcsRects()
		{
			pcsRect = new Rectangle[20];
			for (int i = 0; i < 20; ++i)
			{
				pcsRect[i] = new Rectangle
					(pcsSize * i, 0, pcsSize, pcsSize);
			}
		}

		// чистим 
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// уничтожим битмапы
				if (brdBitmap != null) brdBitmap.Dispose();
				if (pcsBitmap != null) pcsBitmap.Dispose();
				if (imgAttr != null) imgAttr.Dispose();
				
				if (buffer != null) buffer.Dispose();
				if (buffer2 != null) buffer2.Dispose();

				brdBitmap = null;
				pcsBitmap = null;
				buffer = null;
				buffer2 = null;
			}
			base.Dispose (disposing);
		}

		// рисует клеточки
		private void RenderCells()
		{
			// buffer2 is rebuilt from the unchanged background each time, so old frames vanish
			// without redrawing the pieces.
			Graphics g2 = Graphics.FromImage(buffer2);
			g2.DrawImage(buffer, 0, 0);
			DrawCells(g2);
			g2.Dispose();
		}

		// рисует клеточку
		private void DrawCells(Graphics g)
		{
			if (selectedCell.X >= 0)
			{
				DrawFrame(g, selectedCell, selectPen);
			}
			if (hoverCell.X >= 0)
			{
				DrawFrame(g, hoverCell, hoverPen);
			}
		}

		// рисует рамочку вокруг ячейки
		private void DrawFrame(Graphics g, Point cell, Pen pen)
		{
			int left = cell.X * cellSize;
			int top = cell.Y * cellSize;
			// Two nested rectangles form a 2-pixel frame; with cellSize 40 and cell (2, 1) they
			// start at (81, 41) size 39 and (82, 42) size 37, the outer one spanning the cell's
			// pixels 81 to 120.
			g.DrawRectangle(pen, left + 1, top + 1, cellSize - 1, cellSize - 1);
			g.DrawRectangle(pen, left + 2, top + 2, cellSize - 3, cellSize - 3);
		}

		// перерисовывает клеточки
		private void RedrawCells()
		{
			RenderCells();
			this.Invalidate();
		}

		// заполняет расставленными фигурками и выделяет
		private void PrepareBackground()
		{
			// In the constructor LoadBrd runs before any piece image exists, so this returns early
			// there and is called again once both images are loaded.
			if (buffer == null || brdBitmap == null || pcsBitmap == null) 
				return;
			// рисуем
			Graphics g = Graphics.FromImage(buffer);
			for (int i = 0; i < 2; ++i)
			{
				for (int j = 0; j < 7; ++j)
				{
					int left = j * cellSize + 1;
					int top = i * cellSize + 1;
					int sq = (i + j) % 2;
					// доска
					g.DrawImage(brdBitmap, left, top, brdRect[sq],
						GraphicsUnit.Pixel);
					// фигурка
					int pc;
					// In the top row, the left cell shows piece image 16 and the others show 0 to
					// 5; in the bottom row, the left cell shows 15 and the others show 7 to 12.
					if (i == 0) 
					{ 
						if (j == 0) pc = 16; 
						else pc = j - 1;
					}
					else
					{	
						if (j == 0) pc = 15;
						else pc = j + 6;
					}
					g.DrawImage(pcsBitmap, new Rectangle(left, top, pcsSize, pcsSize),
						pcsRect[pc].Left, pcsRect[pc].Top, pcsSize, pcsSize,
						GraphicsUnit.Pixel, imgAttr);
				}
			}
			// подрисовываем рамочку сибна
			g.DrawRectangle(blackPen, 0, 0,
				Size.Width - 1, Size.Height - 1);
	
			
			g.Dispose();
		}
	}
}
