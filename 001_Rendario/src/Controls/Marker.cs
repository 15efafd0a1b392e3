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
}
