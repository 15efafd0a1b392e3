/*
 * Rebuilds a viewer's content from a game's notation tree: Reset asks Gamer for its element data
 * and AddBranchElements walks it recursively, turning each move, comment and variant bracket into
 * a positioned MoveElement or CommentElement in Elements. Each element starts at the end point of
 * the previous one, so the order of the Add calls is the order of the layout. Move elements carry
 * their counter, which links them to SelectedCounter. MaxCounter cuts the main line off after that
 * move, and the SelectedChanged handler copies a clicked move's counter back into selectedCounter.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Rendario.Chess.Gamer;

namespace Rendario.Controls
{
	/// <summary>
	/// Notation viewer
	/// </summary>
	public class Notation : AbstractContainer
	{
		// nota game object
		Nota gamer;
		// selected counter
		int selectedCounter;
		// upper counter limit
		int maxCounter;
		// drawing graphics
		Graphics graphics;
		// width of space
		int spaceWidth;
		// height of character
		int charHeight;

		// regular font
		public static Font regularFont = new Font("Times New Roman", 10, FontStyle.Regular);
		// bold font
		public static Font boldFont = new Font("Times New Roman", 10, FontStyle.Bold);
		// italic font
		public static Font italicFont = new Font("Times New Roman", 10, FontStyle.Italic);

		// main line brush
		public static SolidBrush mainLineBrush = new SolidBrush(Color.Black);
		// first move brush
		public static SolidBrush firstMoveBrush = new SolidBrush(Color.DarkBlue);
		// variant brush
		public static SolidBrush variantBrush = new SolidBrush(Color.Firebrick);
		// simple variant brush
		public static SolidBrush simpleBrush = new SolidBrush(Color.MediumSeaGreen);
		// comment brush
		public static SolidBrush commentBrush = new SolidBrush(Color.Crimson);
		// red brush
		public static SolidBrush redBrush = new SolidBrush(Color.Red);

		/// access to gamer 
		public Nota Gamer
		{
			get { return gamer; }
			set
			{
				// Changing the game drops the selection and sets the limit to 0, so the rebuild
				// shows main-line moves only up to counter 0 until MaxCounter is set.
				gamer = value;
				selectedCounter = -1;
				maxCounter = 0;
				Reset();
			}
		}

		/// access to selected counter
		public int SelectedCounter
		{
			get { return selectedCounter; }
			set
			{
				// selectedCounter is not assigned when a match is found; it follows through
				// Elements_SelectedChanged, and it is cleared to -1 only here when no move has
				// that counter.
				if (selectedCounter == value)
					return;
				// find specified element
				Element el = null;
				foreach (Element e in Elements)
				{
					if (e is MoveElement &&
						((MoveElement)e).Counter == value)
					{
						el = e;
						break;
					}
				}
				Elements.SelectedElement = el;
				if (el == null)
					selectedCounter = -1;
				ScrollToSelected();
			}
		}

		/// access to maximum counter
		public int MaxCounter
		{
			get { return maxCounter; }
			set
			{
				if (maxCounter == value)
					return;
				// Any change in the limit rebuilds all elements.
				maxCounter = value;
				Reset();
			}
		}

		public Notation()
		{
			this.gamer = null;
			this.selectedCounter = -1;
			// 10000 is also the limit passed to every variant branch, so variants are in effect
			// never cut.
			this.maxCounter = 10000;
			this.AutoScroll = false;
			this.HScroll = false;
			this.VScroll = true;
			Elements.SelectedChanged += new EventHandler(Elements_SelectedChanged);
		}

		/// adds comment element
		Point AddCommentElement(string txt, Font font, Brush brush,
			Point ep, int minX)
		{
			// The element may use the width from minX to 2 pixels short of the visible right edge;
			// its EndPoint is where the next element begins.
			CommentElement el = new CommentElement(txt, ep, graphics,
				font, brush, minX, this.VisibleRectangle.Right - 2);
			this.Elements.Add(el);
			return el.EndPoint;
		}

		/// adds move element
		Point AddMoveElement(int counter,
			string txt, Font font, Brush brush,
			Point ep, int minX)
		{
			MoveElement el = new MoveElement(txt, ep, graphics,
				font, brush, minX, this.VisibleRectangle.Right - 2);
			el.Counter = counter;
			this.Elements.Add(el);
			return el.EndPoint;
		}

		/// adds branch
		Point AddBranchElements(int level,
			ElementData[] branch, Point ep,
			int minX, bool isSimple, int maxCounter)
		{
			Font font;
			Brush brush;
			if (level == 0)
			{ // main line
				font = boldFont;
				brush = mainLineBrush;
			}
			else
			{ // variant
				font = regularFont;
				if (isSimple)
					brush = simpleBrush;
				else
					brush = variantBrush;
			}
			// Only the first element of a non-simple variant gets the dark blue brush.
			bool firstMove = !isSimple && level > 0;
			bool isMax = false;
			Brush b;
			for (int i = 0; i < branch.Length; i++)
			{
				if (i == 0 && firstMove)
					b = firstMoveBrush;
				else
					b = brush;
				ElementData move = branch[i];
				if (move is MoveElementData)
				{
					// if we're inside maxCounter move, inside variant,
					// we must finish current variant quickly
					if (isMax)
						break;
					// With maxCounter 5, move 5 is drawn and isMax is set; comments and variants
					// after it still follow, but the next move ends the branch, and counter 6
					// would end it at once.
					int counter = ((MoveElementData)move).Counter;
					if (counter == maxCounter)
					{
						isMax = true;
					}
					else if (counter > maxCounter)
					{
						// end
						break;
					}
					ep = AddMoveElement(counter, move.Text, font, b, ep, minX);
					if (i < branch.Length - 1)
						ep.X += spaceWidth;
				}
				else if (move is VariantsElementData)
				{
					VariantsElementData vars = move as VariantsElementData;
					// The main line never counts as simple, so its variants are always laid out as
					// indented blocks.
					isSimple = vars.IsSimple() && level > 0;
					if (isSimple)
					{
						// simple variant
						ep = AddCommentElement("(", regularFont, firstMoveBrush,
							ep, minX);
						// Simple variants stay inline, each drawn as "(a; b)" in the same line
						// flow.
						for (int j = 0; j < vars.Variants.Length; j++)
						{
							ep = AddBranchElements(level + 1,
								vars.Variants[j], ep, minX, true, 10000);
							if (j < vars.Variants.Length - 1)
								ep = AddCommentElement(";", regularFont, firstMoveBrush,
									ep, minX);
						}
						ep = AddCommentElement(")", regularFont, firstMoveBrush, 
							ep, minX);
						if (i < branch.Length - 1)
							ep.X += spaceWidth;
					}
					else
					{
						// complex variant
						for (int j = 0; j < vars.Variants.Length; j++)
						{
							// Every variant of a complex group starts on its own line, 20 pixels
							// further in; after "]" layout resumes at minX on a new line.
							ep.X = minX + 20;
							ep.Y += charHeight;
							if (j == 0)
								ep = AddCommentElement("[", regularFont,
									firstMoveBrush, ep, minX + 20);
							ep = AddBranchElements(level + 1,
								vars.Variants[j], ep, minX + 20, false, 10000);
							if (j < vars.Variants.Length - 1)
								ep = AddCommentElement(";", regularFont, firstMoveBrush, 
									ep, minX + 20);
						}
						ep = AddCommentElement("]", regularFont, firstMoveBrush, 
							ep, minX + 20);
						ep.X = minX;
						ep.Y += charHeight;
					}
				}
				else // comment text
				{
					ep = AddCommentElement(move.Text, font, commentBrush, ep, minX);
					if (i < branch.Length - 1)
						ep.X += spaceWidth;
				}
			}
			return ep;
		}

		/// resets the content
		public void Reset()
		{
			// With no game the list is only emptied, and no graphics are created.
			if (gamer == null)
			{
				Elements.Clear();
				SelectedCounter = -1;
				return;
			}
			// Events stay blocked while the list is rebuilt, and one content change is raised at
			// the end.
			Elements.BlockEvents = true;
			Elements.Clear();
			// The graphics object and the measured sizes are used by the Add methods, so they must
			// be set before the build and are valid only until the Dispose below.
			graphics = Graphics.FromImage(this.buffer);
			spaceWidth = (int)graphics.MeasureString(" ", Notation.regularFont).Width;
			charHeight = (int)graphics.MeasureString("A", Notation.regularFont).Height;
			// obtain notation elements
			ElementData[] nota = gamer.NotationElements();
			// build notation elements
			Point ep = new Point(2, 2);
			// Layout starts 2 pixels in from the top-left corner.
			AddBranchElements(0, nota, ep, 2, false, maxCounter);
			// clean up
			graphics.Dispose();
			Elements.BlockEvents = false;
			Elements.ForceContentChanged();
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
		}

		/// selected element changed
		void Elements_SelectedChanged(object sender, EventArgs e)
		{
			Element sel = Elements.SelectedElement;
			if (sel == null)
				return;
			// Only move elements update the counter; any other selected element leaves it
			// unchanged.
			if (sel is MoveElement)
				selectedCounter = ((MoveElement)sel).Counter;
		}
	}
}
