using System.Drawing;

namespace Rendario.Controls
{
	/// <summary>
	/// Represents the move in notation
	/// </summary>
	public class MoveElement : TextElement
	{
		int counter;

		/// access to counter
		public int Counter
		{
			get { return counter; }
			set { counter = value; }
		}

		public MoveElement(string text, Point pt, Graphics g, 
			Font font, Brush brush, int minX, int maxX)
			: base(text, pt, g, font, brush, minX, maxX)
		{
			// Starts at -1, marking a move whose counter has not yet been set through Counter.
			counter = -1;
		}
	}
}
