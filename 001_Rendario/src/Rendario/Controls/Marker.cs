/*
 * Draws marks over the chess board. An abstract Marker holds a colour, CellMarker draws a symbol
 * inside one square, and LineMarker joins the centres of two squares. Both find their squares
 * through CellOrigin, which repeats Board's own cell arithmetic (a one-pixel border, row 7 at the
 * top, optional inversion), so marks line up with the drawn pieces. Board passes its cellSize and
 * invert flag, draws all cell markers before all line markers, and then draws its move highlight.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Rendario.Chess.Gamer;

namespace Rendario.Controls
{
	/// <summary>
	/// Метки позиции на доске.
	/// </summary>
	public enum MarkerType
	{
		Unknown,
		Marker,
		Line,
	}

	/// <summary>
	/// Цвет метки.
	/// </summary>
	public enum MarkerColor
	{
		Red,
		Green,
		Yellow,
		Blue
	}

	public enum LineMarkerType
	{
		Dash = 1,
		DashDot = 2,
		Solid1 = 3,
		Solid2 = 4,
		Solid4 = 5,
		Solid6 = 6,
		Solid8 = 7
	}

	public enum CellMarkerType
	{
		Rect = 0,
		BoldCircle = 1,
		Plus = 2,
		Star = 3,
		Romb = 4,
		Minus = 5,
		Circle = 6,
		Cross = 7
	}

	/// <summary>
	/// Метка на доске.
	/// </summary>
	public abstract class Marker
	{
		protected MarkerColor color;

		protected Marker(MarkerColor color)
		{
			this.color = color;
		}

		/// <summary>
		/// Рисует метку на доске, левый верхний угол которой в (x, y).
		/// </summary>
		public abstract void Render(Graphics g, int x, int y, int cellSize, bool invert);

		/// <summary>
		/// Maps the stored enum to a drawing colour; Blue and any value outside the four names both
		/// fall to the default branch.
		/// </summary>
		protected Color DrawColor
		{
			get
			{
				switch (color)
				{
					case MarkerColor.Red: return Color.Red;
					case MarkerColor.Green: return Color.Green;
					case MarkerColor.Yellow: return Color.Yellow;
					default: return Color.Blue;
				}
			}
		}

		/// <summary>
		/// Левый верхний угол клетки, как его считает Board.
		/// </summary>
		protected static Point CellOrigin(byte square, int x, int y, int cellSize, bool invert)
		{
			Point pt = Utils.ByteToColRow(square, invert);
			// Example: with cellSize 40, x = y = 0, and a square mapped to column 2, row 0, the
			// origin is (2 * 40 + 1, (7 - 0) * 40 + 1) = (81, 281), because row 0 sits at the
			// bottom.
			return new Point(x + pt.X * cellSize + 1, y + (7 - pt.Y) * cellSize + 1);
		}
	}

	/// <summary>
	/// Метка клетки.
	/// </summary>
	public class CellMarker: Marker
	{
		private CellMarkerType type;
		private byte square;

		public CellMarker(CellMarkerType type, MarkerColor color, byte square): base(color)
		{
			this.type = type;
			this.square = square;
		}

		public override void Render(Graphics g, int x, int y, int cellSize, bool invert)
		{
			Point o = CellOrigin(square, x, y, cellSize, invert);
			// m is the inset margin, s the side of the inner square r, and c the offset to the
			// cell centre; for cellSize 40 these are 6, 27 and 20.
			int m = cellSize / 6, s = cellSize - 2 * m - 1, c = cellSize / 2;
			Rectangle r = new Rectangle(o.X + m, o.Y + m, s, s);
			// BoldCircle differs from Circle only by this 3-pixel pen.
			using (Pen pen = new Pen(DrawColor, type == CellMarkerType.BoldCircle ? 3 : 2))
			{
				switch (type)
				{
					case CellMarkerType.Rect:
						g.DrawRectangle(pen, o.X, o.Y, cellSize - 2, cellSize - 2);
						break;
					case CellMarkerType.BoldCircle:
					case CellMarkerType.Circle:
						g.DrawEllipse(pen, r);
						break;
					case CellMarkerType.Romb:
						g.DrawPolygon(pen, new Point[] { new Point(o.X + c, r.Top), new Point(r.Right, o.Y + c),
							new Point(o.X + c, r.Bottom), new Point(r.Left, o.Y + c) });
						break;
					// The remaining shapes are built from strokes: Minus is the horizontal bar
					// alone, Plus adds the vertical bar, Cross has only the two diagonals, and
					// Star has all four.
					default:
						if (type != CellMarkerType.Cross)
							g.DrawLine(pen, r.Left, o.Y + c, r.Right, o.Y + c);
						if (type == CellMarkerType.Plus || type == CellMarkerType.Star)
							g.DrawLine(pen, o.X + c, r.Top, o.X + c, r.Bottom);
						if (type == CellMarkerType.Cross || type == CellMarkerType.Star)
						{
							g.DrawLine(pen, r.Left, r.Top, r.Right, r.Bottom);
							g.DrawLine(pen, r.Left, r.Bottom, r.Right, r.Top);
						}
						break;
				}
			}
		}
	}

	/// <summary>
	/// Линия между центрами двух клеток.
	/// </summary>
	public class LineMarker: Marker
	{
		private LineMarkerType type;
		private byte from, to;

		public LineMarker(LineMarkerType type, MarkerColor color, byte from, byte to): base(color)
		{
			this.type = type;
			this.from = from;
			this.to = to;
		}

		public override void Render(Graphics g, int x, int y, int cellSize, bool invert)
		{
			// Indexed by the enum value minus one, so Dash (1) gets width 1, Solid2 (4) gets 2 and
			// Solid8 (7) gets 8.
			int[] widths = { 1, 1, 1, 2, 4, 6, 8 };
			Point p1 = CellOrigin(from, x, y, cellSize, invert), p2 = CellOrigin(to, x, y, cellSize, invert);
			// Offset from a cell origin to its centre, e.g. 19 for cellSize 40, because the origin
			// already includes the border pixel.
			int c = cellSize / 2 - 1;
			using (Pen pen = new Pen(DrawColor, widths[(int)type - 1]))
			{
				if (type == LineMarkerType.Dash)
					pen.DashStyle = DashStyle.Dash;
				else if (type == LineMarkerType.DashDot)
					pen.DashStyle = DashStyle.DashDot;
				g.DrawLine(pen, p1.X + c, p1.Y + c, p2.X + c, p2.Y + c);
			}
		}
	}
}
