using System.Drawing;

namespace Rendario.Controls
{
	/// <summary>
	/// Represents comment in notation
	/// </summary>
	public class CommentElement : TextElement
	{
        public CommentElement(string text, Point pt, Graphics g,
			Font font, Brush brush, int minX, int maxX) : base(
			text, pt, g, font, brush, minX, maxX)
		{
		}

        /// <summary>
        /// Always false, so a comment is never picked by a point hit test, whatever its bounds.
        /// </summary>
        public override bool HitTest(int x, int y)
        {
            // comments do not response
            return false;
        }
    }
}
