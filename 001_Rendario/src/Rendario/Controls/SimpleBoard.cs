using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;

using Rendario.Chess.Gamer;

namespace Rendario.Controls
{
    /// <summary>
    /// Setup board over a 128-byte array indexed 16 * row + col. Only columns 0-7 of each 16-byte
    /// row are used, and row 0 is drawn at the bottom. 136 lies outside the array and stands for no
    /// cell in selectedCell, hoverCell and PointToByte.
    /// </summary>
    public class SimpleBoard : Control
	{
		// chess board bitmap, used for double buffered output
		Bitmap buffer = null;
		// chess board with cells bitmap, used for double bufferd output
		Bitmap buffer2 = null;
		// size of one cell on chess board (in pixels)
		int cellSize = 0;
		// size of one chess piece rectangle (in pixels)
		int pcsSize = 0;
		// size of whole chess board (in pixels)
		int brdSize = 0;
		// pictures of cell backgrounds
		Bitmap brdBitmap = null;
		// pictures of chessmen
		Bitmap pcsBitmap = null;
		// rectangle of transparency
		ImageAttributes imgAttr = null;
		// cell background rectangle list
		Rectangle[] brdRect = null;
		// chessmen rectangle list
		Rectangle[] pcsRect = null;
		// visual chess board, contains indexes to the chess pieces array
		byte[] board = null;
		// board selector, used to put chess pieces with mouse clicking
		BoardSelector selector = null;
		// context menu
		ContextMenu contextMenu;
		MenuItem miClear; // clear
		MenuItem miInitial; // initial position
		MenuItem miWhite; // white pieces only
		MenuItem miBlack; // black pieces only

		// selected cell
		byte selectedCell = 136;
		// cell under the mouse
		byte hoverCell = 136;

		// colors for grid
		static Pen blackPen = new Pen(Color.Black);
		static Pen selectPen = new Pen(Color.Blue);
		static Pen hoverPen = new Pen(Color.Gray);

		/// access to board
		public byte[] Board
		{
			get { return board; }
			set
			{
				// The array is kept by reference, not copied. Later changes by the caller show
				// only after the next RedrawAll.
				board = value;
				// clear selection
				selectedCell = 136;
				RedrawAll();
			}

		}
		/// access to board selector
		public BoardSelector Selector
		{
			get { return selector; }
			set { selector = value; }
		}
		/// Encoded board position representation
		public string BoardEPD
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				// Rows are written from 7 down to 0 with runs of empty squares as digits; a lone
				// piece in column 0 gives that letter followed by 7. Bit 16 marks a black piece,
				// which is written in lower case.
				for (int row = 7; row >= 0; row--)
				{
					int cnt = 0;
					for (int col = 0; col < 8; col++)
					{
						byte index = board[16 * row + col];
						if (index > 0)
						{
							if (cnt > 0)
								sb.Append(cnt.ToString());
							cnt = 0;

							char cCur = (char)Figures.Symbols[index];
							if ((index & 16) != 0)
								cCur = char.ToLower(cCur);
							sb.Append(cCur);
						}
						else
						{
							cnt++;
						}
					}
					if (cnt > 0)
						sb.Append(cnt.ToString());
					if (row > 0)
						sb.Append('/');
				}
				return sb.ToString();
			}
			set
			{

				// clear board
				for (int i = 0; i < 128; i++)
					board[i] = 0;
				int col = 0;
				int row = 7;
				// Stops once column 8 of row 0 is reached, so any fields after the placement are
				// never read. Characters other than digits and '/' go through Figures.Codes.
				for (int i = 0; i < value.Length; i++)
				{
					char c = value[i];
					if (c >= '1' && c <= '8')
					{
						int n = c - '0';
						col += n;
					}
					else if (c == '/')
					{
						col = 0;
						row--;
					}
					else
					{
						board[16 * row + col] =
							(byte)Figures.Codes[c];
						col++;
					}
					if (col == 8 && row == 0)
						break;
				}
				// clear selection
				selectedCell = 136;
				RedrawAll();
			}
		}

		/// construction
		public SimpleBoard(string brdBitmapStr, string pcsBitmapStr)
		{
			// board must exist before LoadBrd and LoadPcs, which redraw from it.
			board = new byte[128];
			for (int i = 0; i < 128; i++)
				board[i] = 0;
			LoadBrd(brdBitmapStr);
			LoadPcs(pcsBitmapStr);
			InitMenu();
		}

		/// creation of popup menu
		void InitMenu()
		{
			// create menus
			this.contextMenu = new ContextMenu();
			this.miClear = new MenuItem();
			this.miClear.Text = "Clear";
			this.miClear.Click += new EventHandler(miClear_Click);
			this.miInitial = new MenuItem();
			this.miInitial.Text = "Initial position";
			this.miInitial.Click += new EventHandler(miInitial_Click);
			this.miWhite = new MenuItem();
			this.miWhite.Text = "White";
			this.miWhite.Click += new EventHandler(miWhite_Click);
			this.miBlack = new MenuItem();
			this.miBlack.Text = "Black";
			this.miBlack.Click += new EventHandler(miBlack_Click);
			// build menu
			this.contextMenu.MenuItems.Add(miClear);
			this.contextMenu.MenuItems.Add(miInitial);
			this.contextMenu.MenuItems.Add(miWhite);
			this.contextMenu.MenuItems.Add(miBlack);
		}

		/// painting
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			// Everything is drawn from buffer2. OnPaintBackground does nothing, so the control is
			// not erased before this copy.
			if (buffer2 != null)
				g.DrawImage(buffer2, 0, 0);
		}

		/// paint background
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// mouse button pressing
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// The right button is handled only on release, where it opens the menu.
			if (e.Button == MouseButtons.Right)
				return;
			byte sq = PointToByte(e.X, e.Y);
			SetHoverCell(sq);
		}

		/// mouse moving
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				return;
			byte sq = PointToByte(e.X, e.Y);
			if (e.Button == MouseButtons.Left)
				SetHoverCell(sq);
			else
				SetHoverCell(136);
		}

		/// mouse button releasing
		protected override void OnMouseUp(MouseEventArgs e)
		{
			// first handle and clear for frames rendering
			if (e.Button == MouseButtons.Right)
				contextMenu.Show(this, new Point(e.X, e.Y));
			// Hover is cleared for both buttons, before the right-button return.
			SetHoverCell(136);
			if (e.Button == MouseButtons.Right)
				return;

			byte sq = PointToByte(e.X, e.Y);
			if (sq == 136)
				return;
			if (selector == null)
				return;
			switch (selector.Selected)
			{
				case BoardSelector.Arrow:
					// A first click selects an occupied cell. With a selection, an empty target
					// receives the piece and becomes selected, while an occupied target only moves
					// the selection, with no capture.
					if (selectedCell != 136)
					{
						if (sq == selectedCell)
							return;
						if (board[sq] == 0)
						{
							board[sq] = board[selectedCell];
							board[selectedCell] = 0;
						}
						selectedCell = sq;
					}
					else if (board[sq] > 0)
					{
						selectedCell = sq;
					}

					break;
				case BoardSelector.Eraser:
					board[sq] = 0;
					if (sq == selectedCell)
						selectedCell = 136;
					break;
				default:
					// Any other selector value is stored directly as the piece code.
					board[sq] = selector.Selected;
					break;
			}
			RedrawAll();
		}

		/// sets the new hover cell
		void SetHoverCell(byte cell)
		{
			if (hoverCell == cell)
				return;
			hoverCell = cell;
			RedrawCells();
		}

		/// loads the board bitmap
		public void LoadBrd(string brdBitmapStr)
		{
			if (!File.Exists(brdBitmapStr))
				throw new ArgumentException(
					"ChessGraphics::LoadBrd : File " + brdBitmapStr + " doesn't exist.");
			if (brdBitmap != null)
				brdBitmap.Dispose();
			brdBitmap = new Bitmap(brdBitmapStr);
			// The board bitmap holds two cell pictures side by side, so its height is the cell
			// size. The +2 adds a one-pixel border on each side: with cellSize 30 the control is
			// 242 pixels.
			cellSize = brdBitmap.Height;
			brdSize = cellSize * 8 + 2; // one pixel border around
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

		/// loads the chess pieces bitmap
		public void LoadPcs(string pcsBitmapStr)
		{
			if (!File.Exists(pcsBitmapStr))
				throw new ArgumentException(
					"ChessGraphics::LoadPcs : File " + pcsBitmapStr + " doesn't exist.");
			if (pcsBitmap != null)
				pcsBitmap.Dispose();
			pcsBitmap = new Bitmap(pcsBitmapStr);
			pcsSize = pcsBitmap.Height;
			if (imgAttr != null)
				imgAttr.Dispose();
			imgAttr = new ImageAttributes();
			// The colour of the top-left pixel is drawn as transparent.
			imgAttr.SetColorKey(pcsBitmap.GetPixel(0, 0), pcsBitmap.GetPixel(0, 0));
			FillPcsRects();
			RedrawAll();
		}

		/// fills the cell background images rectangles
		void FillBrdRects()
		{
			brdRect = new Rectangle[2];
			brdRect[0] = new Rectangle(0, 0, cellSize, cellSize);
			brdRect[1] = new Rectangle(0, 0, cellSize, cellSize);
			brdRect[1].Offset(cellSize, 0); // next pic
		}

		/// fills the chessmen images rectangles
		void FillPcsRects()
		{
			// White pictures go to codes 1-6 and black to 17-22, so bit 16 selects the black set.
			// Black pictures start at slot 7 of the strip, and other indices stay empty.
			pcsRect = new Rectangle[24];
			for (int i = 0; i < 6; i++)
			{
				pcsRect[1 + i] = new Rectangle(
					pcsSize * i, 0, pcsSize, pcsSize); // white
				pcsRect[1 + 16 + i] = new Rectangle(
					pcsSize * (i + 7), 0, pcsSize, pcsSize); // black
			}
		}

		/// release resources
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
				brdBitmap = null;
				pcsBitmap = null;
				buffer = null;
				buffer2 = null;
			}
			base.Dispose(disposing);
		}

		/// renders chess position to the double buffer
		void RenderPosition()
		{
			// Returns early while a bitmap is missing, as during the constructor's LoadBrd before
			// LoadPcs.
			if (brdBitmap == null || pcsBitmap == null || buffer == null)
				return;
			Graphics g = Graphics.FromImage(buffer);
			// draw cell background
			for (int r = 7; r >= 0; r--)
				for (int c = 0; c < 8; c++)
				{
					int cell = Utils.ColRowToByte(c, r);
					int cur = board[cell];
					int x = c * cellSize + 1;
					int y = (7 - r) * cellSize + 1;
					// Picks the second picture when c + r is even, e.g. column 0 row 0.
					int rectIndex = (c + r + 1) % 2; // which background
					g.DrawImage(brdBitmap, x, y, brdRect[rectIndex],
						GraphicsUnit.Pixel);
					if (cur > 0) // chessman
					{
						// Pieces are drawn at pcsSize and not scaled to cellSize.
						g.DrawImage(
							pcsBitmap,
							new Rectangle(x, y, pcsSize, pcsSize),
							pcsRect[cur].Left, pcsRect[cur].Top, pcsSize, pcsSize,
							GraphicsUnit.Pixel, imgAttr);
					}
				}
			// draw chesboard border
			g.DrawRectangle(blackPen, 0, 0, brdSize - 1, brdSize - 1);
			// clean up
			g.Dispose();
		}

		/// renders chess cells frames to the second double buffer
		void RenderCells()
		{
			// buffer2 is buffer plus the frames, so a hover change redraws only the frames.
			// RenderPosition must run first when the position changes.
			Graphics gTo = Graphics.FromImage(buffer2);
			// copy chessboard
			gTo.DrawImage(buffer, 0, 0);
			// draw cell frames
			DrawCells(gTo);
			// clean up
			gTo.Dispose();
		}

		/// draws cell frames
		void DrawCells(Graphics g)
		{
			// paint selected and hover cell frames
			if (selectedCell != 136)
				DrawFrame(g, selectedCell, selectPen);
			// Hover is drawn after the selection, so it shows on top when both are on one cell.
			if (hoverCell != 136)
				DrawFrame(g, hoverCell, hoverPen);
		}

		/// draws cell frame
		void DrawFrame(Graphics g, byte cell, Pen pen)
		{
			int x, y;
			Point point = Utils.ByteToColRow(cell);
			x = point.X * cellSize;
			y = (7 - point.Y) * cellSize;
			// Two nested rectangles give a two-pixel frame inside the cell.
			g.DrawRectangle(pen, x + 1, y + 1, cellSize - 1,
				cellSize - 1);
			g.DrawRectangle(pen, x + 2, y + 2, cellSize - 3,
				cellSize - 3);
		}

		/// calculates chess square coordinates by point
		byte PointToByte(int x, int y)
		{
			// With cellSize 30, the point (45, 20) gives col 1, row 7, square 113.
			int col = x / cellSize;
			int row = 7 - y / cellSize;
			if (col < 0 || col > 7 || row < 0 || row > 7)
				return 136;
			return (byte)(row * 16 + col);
		}

		/// calculates chess square coordinates by point
		byte PointToByte(Point pt)
		{
			return PointToByte(pt.X, pt.Y);
		}

		/// redraws only changed cells
		void RedrawCells()
		{
			// rerender second buffer
			RenderCells();
			// redraw cells
			Invalidate();
		}

		/// redraw total board
		void RedrawAll()
		{
			// rerender buffers
			RenderPosition();
			RenderCells();
			// redraw
			Invalidate();
		}

		/// clears the inner representation of the chessboard
		public void Clear()
		{
			// clear
			for (int i = 0; i < 128; i++)
				board[i] = 0;
			// clear the selected cell too
			selectedCell = 136;
			RedrawAll();
		}

		/// sets the chessboard to the initial position
		public void SetInitial()
		{
			// set
			Generator gen = new Generator();
			// Copies Generator's board into this array.
			for (int i = 0; i < 128; i++)
				board[i] = gen.Board[i];
			// clear the selected cell too
			selectedCell = 136;
			RedrawAll();
		}

		/// sets the chessboard with black pieces only
		public void SetBlack()
		{
			// set
			Generator gen = new Generator();
			// Indices 96-127 are rows 6 and 7.
			for (int i = 96; i < 128; i++)
				board[i] = gen.Board[i];
			for (int i = 0; i < 96; i++)
				board[i] = 0;
			// clear the selected cell too
			selectedCell = 136;
			RedrawAll();
		}

		/// sets the chessboard with white pieces only
		public void SetWhite()
		{
			// set
			Generator gen = new Generator();
			// Indices 0-31 are rows 0 and 1.
			for (int i = 0; i < 32; i++)
				board[i] = gen.Board[i];
			for (int i = 32; i < 128; i++)
				board[i] = 0;
			// clear the selected cell too
			selectedCell = 136;
			RedrawAll();
		}

		//// clear selected
		private void miClear_Click(object sender, EventArgs e)
		{
			Clear();
		}

		/// set initial position
		private void miInitial_Click(object sender, EventArgs e)
		{
			SetInitial();
		}

		/// white pieces
		private void miWhite_Click(object sender, EventArgs e)
		{
			SetWhite();
		}

		/// black pieces
		private void miBlack_Click(object sender, EventArgs e)
		{
			SetBlack();
		}
	}
}
