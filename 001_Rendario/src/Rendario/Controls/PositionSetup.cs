/*
 * Lets the user build a chess position and turns it into an EPD string of placement, side to move,
 * castling rights and en-passant square, or reads such a string back into the controls. A
 * SimpleBoard stays on top, and two overlapping panels take turns below it: the piece selector
 * with Clear and Initial on one, castling, move number and side to move on the other. The EPD
 * getter first runs IsCorrect, which itself builds the string with ConstructEPD to run a check
 * test. The castling boxes are indexed K, Q, k, q in every method that reads or writes them.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using Rendario.Chess.Gamer;

namespace Rendario.Controls
{
	/// <summary>
	/// Control for setting up a chess position.
	/// </summary>
	public class PositionSetup : Control
	{
		/// <summary>
		/// Holds the piece placement; IsCorrect reads it both as an EPD placement string and as the
		/// Board index array.
		/// </summary>
		private SimpleBoard board;
		private BoardSelector selector;
		
		private Button clearButton, initialButton;

		/// <summary>
		/// Always four boxes in the order K, Q, k, q, matching the EPD castling letters.
		/// </summary>
		private CheckBox[] castlingsBoxes;
		private TextBox epBox, moveNumberBox;
		private RadioButton whiteButton, blackButton;
		
		/// <summary>
		/// Both panels sit at the same location; ShowPage keeps exactly one of them visible.
		/// </summary>
		private Panel page1, page2;
		private Button nextPrevButton;

		private Label castlingsLabel, epLabel, moveLabel, ofLabel;

		// Return null if not correct
		public string EPD 
		{ 
			// Yields null for any position IsCorrect rejects. The string stops at the en-passant
			// field and carries no move counters, so MoveNumber has to be read separately.
			get { return IsCorrect() ? ConstructEPD() : null; } 
			set
			{
				try 
				{
					// The board is loaded before parsing, so if parsing throws, the catch block's
					// SetInitial replaces this board as well.
					board.BoardEPD = value;

					string s = value;
					int posStart, posEnd;

					// Side To Move
					posStart = s.IndexOf( ' ' ) + 1;
					// The character right after the first space is the side to move; anything
					// other than 'w' selects black.
					if ( s[posStart] == 'w' )
						whiteButton.Checked = true;
					else
						blackButton.Checked = true;

					// castlings
					posStart += 2;
					// Skipping two characters (side letter and space) puts posStart at the
					// castling field, which runs to the next space.
					posEnd = s.IndexOf( ' ', posStart );
					string cast = s.Substring( posStart, posEnd - posStart );
					// All boxes are cleared first, so "-" or any letter outside KQkq leaves every
					// castling right off.
					for ( int i = 0; i < 4; i++ )
						castlingsBoxes[i].Checked = false;
					for ( int i = 0; i < cast.Length; i++ )
					{
						switch ( cast[i] )
						{
							case 'K':
								castlingsBoxes[0].Checked = true;
								break;
							case 'Q':
								castlingsBoxes[1].Checked = true;
								break;
							case 'k':
								castlingsBoxes[2].Checked = true;
								break;
							case 'q':
								castlingsBoxes[3].Checked = true;
								break;
						}
					}

					// epSquare
					posStart += posEnd - posStart + 1;
					// posStart now points just past the castling field. For "... w KQkq e3 0 1"
					// the en-passant field is "e3"; with no counters after it, the field runs to
					// the end of the string.
					posEnd = s.IndexOf( ' ', posStart );
					if ( posEnd < 0 ) // have no hmCounter and moveCounter
						posEnd = s.Length;
					string epSq = s.Substring( posStart, posEnd - posStart );
					if ( epSq != "-" )
						epBox.Text = epSq;
					else
						epBox.Text = "";
				}
				catch
				{
					// A string that is too short or has no spaces throws out of IndexOf/Substring
					// arithmetic and lands here, resetting the whole setup.
					SetInitial();
				}
			} 
		}

		public int MoveNumber
		{
			get 
			{
				try
				{
					return Convert.ToInt32( moveNumberBox.Text );
				}
				catch // IndexOutOfRangeException, ArgumentException, ArgumentOutOfRangeException, FormatException, OverflowException
				{
					// Empty, non-numeric or overflowing text all give 1; a negative number such as
					// "-3" passes through unchanged.
					return 1;
				}
			}
			set
			{
				moveNumberBox.Text = value.ToString();
			}
		}

		public int SelectedPage
		{
			get { return page1.Visible ? 1 : 2; }
			// The getter reports only 1 or 2; the setter shows page 2 for any value other than 1.
			set { ShowPage( value ); }
		}
		
		public PositionSetup( string brdBitmapStr, string pcsBitmapStr, string brdBitmapStr_x2, string pcsBitmapStr_x2 )
		{
			// The fixed 240x268 size must be set before InitControls, which lays every child out
			// from Width and Height; SetInitial comes after, since it touches the board and boxes
			// InitControls creates.
			Size = new Size( 240, 268 );

			// Add controls
			InitControls( brdBitmapStr, pcsBitmapStr );

			// Init position
			SetInitial();

			// Resize bitmaps if need
			if ( Math.Min( Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height ) /
				240 == 2 )
			{
				// Integer division makes this true only when the smaller primary-screen side is
				// 480 to 719 pixels.
				board.LoadBrd( brdBitmapStr_x2 );
				board.LoadPcs( pcsBitmapStr_x2 );
				// Whatever size the board and selector have after loading the larger bitmaps is
				// halved, giving them the same on-screen footprint as at scale 1.
				board.Size = new Size( board.Width/2, board.Height/2 );
				selector.LoadBrd( brdBitmapStr_x2 );
				selector.LoadPcs( pcsBitmapStr_x2 );
				selector.Size = new Size( selector.Width/2, selector.Height/2 );
			}
		}
		
		private void InitControls( string brdBitmapStr, string pcsBitmapStr )
		{
			board = new SimpleBoard( brdBitmapStr, pcsBitmapStr );
			board.Location = new Point( ( Width - board.Width ) / 2, 2 );
			Controls.Add( board );

			page1 = new Panel();
			page1.Location = new Point( 0, board.Bottom + 2 );
			// Each panel stops 20 pixels above the control's bottom, leaving room for the
			// Next/Prev button placed below it.
			page1.Size = new Size( Width, Height - page1.Top - 20 );
			page1.Visible = true;
			Controls.Add( page1 );

			page2 = new Panel();
			page2.Location = new Point( 0, board.Bottom + 2 );
			page2.Size = new Size( Width, Height - page2.Top - 20 );
			page2.Visible = false;
			Controls.Add( page2 );

			nextPrevButton = new Button();
			nextPrevButton.Location = new Point( ( Width - 60 ) / 2, page1.Bottom + 2 );
			nextPrevButton.Size = new Size( 60, Height - nextPrevButton.Top - 2 );
			nextPrevButton.Text = "Next >";
			nextPrevButton.Click += new EventHandler( this.nextPrevButton_Click );
			Controls.Add( nextPrevButton );

			selector = new BoardSelector( brdBitmapStr, pcsBitmapStr );
			selector.Location = new Point( 2, 0 );
			page1.Controls.Add( selector );
			// Hands the selector to the board; what the board does with it is inside SimpleBoard.
			board.Selector = selector;

			clearButton = new Button();
			clearButton.Location = new Point( selector.Right + 2, selector.Top );
			clearButton.Size = new Size( Width - selector.Width - 6, ( selector.Height - 2 ) / 2 );
			clearButton.Text = "Clear";
			clearButton.Click += new EventHandler( this.clearButton_Click );
			page1.Controls.Add( clearButton );

			initialButton = new Button();
			initialButton.Location = new Point( selector.Right + 2, clearButton.Bottom + 2 );
			initialButton.Size = new Size( Width - selector.Width - 6, ( selector.Height - 2 ) / 2 );
			initialButton.Text = "Initial";
			initialButton.Click += new EventHandler( this.initialButton_Click );
			page1.Controls.Add( initialButton );

			castlingsLabel = new Label();
			castlingsLabel.Location = new Point( 0, 4 );
			castlingsLabel.Size = new Size( 50, 20 );
			castlingsLabel.Text = "Castlings:";
			page2.Controls.Add( castlingsLabel );

			castlingsBoxes = new CheckBox[4];
			castlingsBoxes[0] = new CheckBox();
			castlingsBoxes[0].Text = "K";
			castlingsBoxes[0].Size = new Size( 28, 20 );
			castlingsBoxes[0].Location = new Point( castlingsLabel.Right + 2, 2 );
			page2.Controls.Add( castlingsBoxes[0] );

			castlingsBoxes[1] = new CheckBox();
			castlingsBoxes[1].Text = "Q";
			castlingsBoxes[1].Size = new Size( 28, 20 );
			castlingsBoxes[1].Location = new Point( castlingsBoxes[0].Right + 2, 2 );
			page2.Controls.Add( castlingsBoxes[1] );

			castlingsBoxes[2] = new CheckBox();
			castlingsBoxes[2].Text = "k";
			castlingsBoxes[2].Size = new Size( 28, 20 );
			castlingsBoxes[2].Location = new Point( castlingsBoxes[1].Right + 2, 2 );
			page2.Controls.Add( castlingsBoxes[2] );

			castlingsBoxes[3] = new CheckBox();
			castlingsBoxes[3].Text = "q";
			castlingsBoxes[3].Size = new Size( 28, 20 );
			castlingsBoxes[3].Location = new Point( castlingsBoxes[2].Right + 2, 2 );
			page2.Controls.Add( castlingsBoxes[3] );

			// Centres the castling row. With label 0..50 and boxes at 52, 82, 112, 142 each 28
			// wide, the row ends at 170, so shift = (240 - 170) / 2 = 35.
			int shift = ( Width - ( castlingsBoxes[3].Right - castlingsLabel.Left ) ) / 2;
			castlingsLabel.Left += shift;
			for ( int i = 0; i < 4; i++ )
				castlingsBoxes[i].Left += shift;

			epLabel = new Label();
			epLabel.Location = new Point( 8, castlingsLabel.Bottom + 4 );
			epLabel.Size = new Size( 41, 20 );
			epLabel.Text = "EP Sq:";
			page2.Controls.Add( epLabel );

			epBox = new TextBox();
			epBox.Size = new Size( 24, 18 );
			epBox.Location = new Point( epLabel.Right + 2, castlingsLabel.Bottom + 2 );
			page2.Controls.Add( epBox );

			moveLabel = new Label();
			moveLabel.Location = new Point( epBox.Right + 4, castlingsLabel.Bottom + 4 );
			moveLabel.Size = new Size( 34, 20 );
			moveLabel.Text = "Move";
			page2.Controls.Add( moveLabel );

			moveNumberBox = new TextBox();
			moveNumberBox.Size = new Size( 24, 18 );
			moveNumberBox.Location = new Point( moveLabel.Right + 2, castlingsLabel.Bottom + 2 );
			moveNumberBox.Text = "1";
			page2.Controls.Add( moveNumberBox );

			ofLabel = new Label();
			ofLabel.Location = new Point( moveNumberBox.Right + 2, castlingsLabel.Bottom + 4 );
			ofLabel.Size = new Size( 20, 20 );
			ofLabel.Text = "of";
			page2.Controls.Add( ofLabel );
			
			whiteButton = new RadioButton();
			whiteButton.Text = "W";
			whiteButton.Size = new Size( 32, 20 );
			whiteButton.Location = new Point( ofLabel.Right + 2, castlingsLabel.Bottom + 3 );
			whiteButton.Checked = true;
			page2.Controls.Add( whiteButton );

			blackButton = new RadioButton();
			blackButton.Text = "B";
			blackButton.Size = new Size( 32, 20 );
			blackButton.Location = new Point( whiteButton.Right + 3, castlingsLabel.Bottom + 3 );
			page2.Controls.Add( blackButton );

			// The en-passant box is hidden, so only the EPD setter fills it, yet ConstructEPD and
			// IsCorrect still read its text.
			epBox.Visible = epLabel.Visible = false;
		}

		/// <summary>
		/// An overload taking bitmap names, not an override of Control.OnResize. It stretches the
		/// control to the primary screen's working area and reloads the given bitmaps without the
		/// halving the constructor applies.
		/// </summary>
		public void OnResize( string brdBitmapStr, string pcsBitmapStr )
		{
			SuspendLayout();

			// Get screen view area
			int width = Screen.PrimaryScreen.WorkingArea.Width;
			int height = Screen.PrimaryScreen.WorkingArea.Height;

			// If horisontal orientation
			bool isHorisontal = width > height;

			// Same integer scale as in the constructor: 1 below 480 pixels on the smaller side, 2
			// from 480 to 719, and so on.
			int scale = Math.Min( Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height ) /
				240;

			// Get maximum view area dimensions
			Size = new Size( width, height );

			board.LoadBrd( brdBitmapStr );
			board.LoadPcs( pcsBitmapStr );
			
			selector.LoadBrd( brdBitmapStr );
			selector.LoadPcs( pcsBitmapStr );

			// Update 1st option controls
			board.Location = new Point( ( Width - board.Width ) / 2, 2 );
			page1.Location = new Point( 0, board.Bottom + 2 * scale );
			page2.Location = page1.Location;
			clearButton.Location = new Point( selector.Right + 2 * scale, selector.Top );
			// Landscape puts Next/Prev at the right edge beside the pages and pulls the move row
			// up to touch the castling row; portrait centres the button under page1 and keeps
			// scaled gaps. page1's size is not changed here, so page1.Bottom still reflects its
			// original height.
			if ( isHorisontal )
			{
				// Update Next-Prev button
				nextPrevButton.Location = new Point( Right - nextPrevButton.Width - 4 * scale, 
					page1.Top );

				clearButton.Height = ( selector.Height - 2 * scale ) / 2;
				initialButton.Height = clearButton.Height;

				// Update 2nd option controls
				// CASTLINGS
				// Shift to the left
				moveLabel.Location = 
					new Point( castlingsLabel.Left, castlingsLabel.Bottom );
				moveNumberBox.Location =
					new Point( moveLabel.Right + 2 * scale, castlingsLabel.Bottom );
				ofLabel.Location =
					new Point( moveNumberBox.Right + 2 * scale, castlingsLabel.Bottom );
				whiteButton.Location = 
					new Point( ofLabel.Right + 2 * scale, castlingsLabel.Bottom );
				blackButton.Location = 
					new Point( whiteButton.Right + 3 * scale, castlingsLabel.Bottom );
			}
			else
			{
				// Update Next-Prev button
				nextPrevButton.Location = 
					new Point( ( Width - 60 * scale ) / 2, page1.Bottom + 2 );

				clearButton.Height = ( selector.Height - 2 * scale ) / 2;
				initialButton.Height = clearButton.Height;

				// Update 2nd option controls
				// CASTLINGS
				// Shift to the left
				moveLabel.Location = 
					new Point( castlingsLabel.Left, castlingsLabel.Bottom + 4 * scale );
				moveNumberBox.Location =
					new Point( moveLabel.Right + 2 * scale, castlingsLabel.Bottom + 2 * scale );
				ofLabel.Location =
					new Point( moveNumberBox.Right + 2 * scale, castlingsLabel.Bottom + 4 * scale );
				whiteButton.Location = 
					new Point( ofLabel.Right + 2 * scale, castlingsLabel.Bottom + 3 * scale );
				blackButton.Location = 
					new Point( whiteButton.Right + 3 * scale, castlingsLabel.Bottom + 3 * scale );
			}
			// Placed after both branches because it depends on clearButton's height, which each
			// branch sets.
			initialButton.Location = new Point( clearButton.Left, clearButton.Bottom + 2 * scale );

			ResumeLayout();
		}
		
		private void nextPrevButton_Click( object sender, EventArgs e )
		{
			if ( page1.Visible )
				ShowPage( 2 );
			else
				ShowPage( 1 );
		}

		// Switch between two options: setup and side-to-move(castlings,...)
		private void ShowPage( int pageNumber )
		{
			// Any value other than 1 shows page 2.
			if ( pageNumber == 1 )
			{
				page1.Visible = true;
				page2.Visible = false;
				nextPrevButton.Text = "Next >";
			}
			else
			{
				page1.Visible = false;
				page2.Visible = true;
				nextPrevButton.Text = "< Prev";
			}
		}
		
		// Init/Clear board
		public void Clear()
		{
			// Unlike SetInitial, every castling right is switched off; both reset en passant, move
			// number 1 and white to move.
			board.Clear();
			foreach( CheckBox cb in castlingsBoxes )
				cb.Checked = false;
			epBox.Text  = "";
			moveNumberBox.Text = "1";
			whiteButton.Checked = true;
		}

		/// <summary>
		/// Also the fallback the EPD setter uses when parsing fails.
		/// </summary>
		public void SetInitial()
		{
			board.SetInitial();
			foreach( CheckBox cb in castlingsBoxes )
				cb.Checked = true;
			epBox.Text  = "";
			moveNumberBox.Text = "1";
			whiteButton.Checked = true;
		}

		private void clearButton_Click( object sender, EventArgs e )
		{
			Clear();
		}

		private void initialButton_Click( object sender, EventArgs e )
		{
			SetInitial();
		}

		// Check if correct position
		private bool IsCorrect()
		{
			// Counts come from letters in the placement string; digits and '/' match no case and
			// are ignored.
			int wPiecesNumber = 0;
			int wPawnsNumber = 0;
			int wKingsNumber = 0;
			int wKnightsNumber = 0;
			int wBishopsNumber = 0;
			int wQueensNumber = 0;
			int wRooksNumber = 0;

			// counts of signle pieces (1st is a total number of pieces)
			int bPiecesNumber = 0;
			int bPawnsNumber = 0;
			int bKingsNumber = 0;
			int bKnightsNumber = 0;
			int bBishopsNumber = 0;
			int bQueensNumber = 0;
			int bRooksNumber = 0;

			string s = board.BoardEPD;
			for ( int i = 0; i < s.Length; i++ )
				switch ( s[i] )
				{
					case 'P':
						wPawnsNumber++;
						wPiecesNumber++;
						break;
					case 'N':
						wKnightsNumber++;
						wPiecesNumber++;
						break;
					case 'B':
						wBishopsNumber++;
						wPiecesNumber++;
						break;
					case 'R':
						wRooksNumber++;
						wPiecesNumber++;
						break;
					case 'Q':
						wQueensNumber++;
						wPiecesNumber++;
						break;
					case 'K':
						wKingsNumber++;
						wPiecesNumber++;
						break;
					case 'p':
						bPawnsNumber++;
						bPiecesNumber++;
						break;
					case 'n':
						bKnightsNumber++;
						bPiecesNumber++;
						break;
					case 'b':
						bBishopsNumber++;
						bPiecesNumber++;
						break;
					case 'r':
						bRooksNumber++;
						bPiecesNumber++;
						break;
					case 'q':
						bQueensNumber++;
						bPiecesNumber++;
						break;
					case 'k':
						bKingsNumber++;
						bPiecesNumber++;
						break;
				}
			
			// Requires 2 to 32 pieces, at most 8 pawns and exactly one king per side, and at most
			// 15 non-king pieces per side.
			int totalNumber = wPiecesNumber + bPiecesNumber;
			if ( totalNumber < 2 ) 
				return false;
			if ( totalNumber > 32 )
				return false;
			if ( wPawnsNumber > 8 )
				return false;
			if ( bPawnsNumber > 8 )
				return false;
			if ( wKingsNumber != 1 )
				return false;
			if ( bKingsNumber != 1 )
				return false;
			// Each pawn-plus-piece limit is the 8 starting pawns plus that piece's starting count,
			// since every extra piece uses up a promoted pawn: 8 + 2 = 10 for knights, bishops and
			// rooks, and 8 + 1 = 9 for queens.
			if ( wPawnsNumber + wKnightsNumber + wBishopsNumber + wRooksNumber + 
				 wQueensNumber > 15 )
				return false;
			if ( bPawnsNumber + bKnightsNumber + bBishopsNumber + bRooksNumber + 
				 bQueensNumber > 15 )
				return false;
			if ( wPawnsNumber + wKnightsNumber > 10 )
				return false;
			if ( wPawnsNumber + wBishopsNumber > 10 )
				return false;
			if ( wPawnsNumber + wRooksNumber > 10 )
				return false;
			if ( wPawnsNumber + wQueensNumber > 9 )
				return false;
			if ( bPawnsNumber + bKnightsNumber > 10 )
				return false;
			if ( bPawnsNumber + bBishopsNumber > 10 )
				return false;
			if ( bPawnsNumber + bRooksNumber > 10 )
				return false;
			if ( bPawnsNumber + bQueensNumber > 9 )
				return false;

			// Check position of Pawns - no pawns on the first and last ranks
			for( int i = 0; i < 8; i++ )
				if ( ( board.Board[i] == 1 ) || ( board.Board[i] == 17 ) ) 
					return false;

			// Indices 112 to 119 are the last rank's squares in the Board array.
			for( int i = 0; i < 8; i++ )
				if ( ( board.Board[112 + i] == 1 ) || ( board.Board[112 + i] == 17 ) ) 
					return false;

			// Castlings
			if ( castlingsBoxes[0].Checked )
				if ( ( board.Board[4] != 6 ) || ( board.Board[7] != 4 ) )
					return false;
			// Each checked castling box demands fixed codes at the king's and the matching rook's
			// start indices; an unchecked box imposes nothing.
			if ( castlingsBoxes[1].Checked )
				if ( ( board.Board[4] != 6 ) || ( board.Board[0] != 4 ) )
					return false;
			if ( castlingsBoxes[2].Checked )
				if ( ( board.Board[116] != 22 ) || ( board.Board[119] != 20 ) )
					return false;
			if ( castlingsBoxes[3].Checked )
				if ( ( board.Board[116] != 22 ) || ( board.Board[112] != 20 ) )
					return false;

			// The box is only checked when it is non-empty; its file letter is never validated,
			// only the rank digit.
			if ( epBox.Text != "" )
			{
				int row = 0;
				try
				{
					// For "e6" this parses 6; a single character such as "e" leaves an empty
					// string, int.Parse throws, and the position is rejected.
					row = int.Parse( epBox.Text.Substring( 1 ) );
				}
				catch
				{
					return false;
				}
				// White to move needs an en-passant rank of 6 (a black pawn has just advanced two
				// squares); black to move needs rank 3.
				if ( whiteButton.Checked )
				{
					if ( row != 6 )
						return false;
				}
				else
				{
					if ( row != 3 )
						return false;
				}
			}

			// Loads the string this control itself builds, so Rules sees the same placement, side,
			// castling and en-passant data.
			Rules rules = new Rules();
			rules.LoadFEN( ConstructEPD() );

			// If the side that just moved, 1 - rules.Player, is left in check, the position cannot
			// arise and is rejected.
			if( rules.IsPlayerCheck( (byte)( 1 - rules.Player ) ) )
				return false;
			return true;
		}

		// Construct EPD string
		private String ConstructEPD()
		{
			StringBuilder s = new StringBuilder();

			// Board
			s.Append( board.BoardEPD );

			// Side to move
			s.Append( " " );
			s.Append( whiteButton.Checked ? 'w' : 'b' );
			s.Append( " " );
			// Letters are always written in KQkq order whatever order they were given in; with no
			// box checked the field is "-". For white to move with only K and q checked and no en
			// passant, the result is "<placement> w Kq -".
			if ( castlingsBoxes[0].Checked || castlingsBoxes[1].Checked ||
				castlingsBoxes[2].Checked || castlingsBoxes[3].Checked )
			{
				if ( castlingsBoxes[0].Checked )
					s.Append( "K" );
				if ( castlingsBoxes[1].Checked )
					s.Append( "Q" );
				if ( castlingsBoxes[2].Checked )
					s.Append( "k" );
				if ( castlingsBoxes[3].Checked )
					s.Append( "q" );
			}
			else
				s.Append( "-" );

			// EP square
			s.Append( " " );
			// Empty en-passant text becomes "-"; otherwise the text is appended as typed, so
			// ConstructEPD itself does no checking.
			s.Append( epBox.Text == "" ? "-" : epBox.Text );

			return s.ToString();
		}
	} // class PositionSetup
} // namespace Rendario.Controls
