/*
 * Exercises the board and its sibling controls with no running program: the helpers call Control's
 * protected OnMouseDown, OnMouseUp and OnPaint through reflection, so clicks and painting run
 * synchronously on the test thread. Boards load the 20-pixel board and piece bitmaps from the
 * Media folder beside the assembly and take their position from a FEN. Results are read from the
 * MoveMade event, the position's EPD and pixel colours of an off-screen paint. The animation test
 * instead pumps messages with Application.DoEvents until MoveAnimated fires.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Rendario.Chess.Gamer;
using Rendario.Controls;
using Xunit;

namespace Rendario.Tests
{
  /// <summary>
  /// L6-L9: the board, position setup, notation and image button controls.
  /// </summary>
  public class RendarioTests
  {
    private static string Media(string name)
    {
      return Path.Combine(Path.GetDirectoryName(typeof(Board).Assembly.Location), "Media", name);
    }

    private static void Invoke(Control control, string method, EventArgs args)
    {
      // Looked up on Control rather than on the runtime type, so the protected base method is
      // found; invoking a virtual through reflection still runs the control's override.
      typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
    }

    private static void Click(Control control, int x, int y)
    {
      // A press and a release at the same point form one click.
      Invoke(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
      Invoke(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
    }

    // centre of a square on a 20 pixel board, white at the bottom
    private static void ClickSquare(Control control, string square)
    {
      // Files a to h map to x = 10 to 150 and ranks 8 to 1 to y = 10 to 150; e2 gives x = 4 * 20 +
      // 10 = 90 and y = (7 - 1) * 20 + 10 = 130.
      Click(control, (square[0] - 'a') * 20 + 10, (7 - (square[1] - '1')) * 20 + 10);
    }

    private static Bitmap Paint(Control control)
    {
      // Painting goes into a bitmap of the control's size, so no window or handle is needed.
      Bitmap bitmap = new Bitmap(control.Width, control.Height);
      using (Graphics g = Graphics.FromImage(bitmap))
        Invoke(control, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, control.Width, control.Height)));
      return bitmap;
    }

    private static Board NewBoard(string fen)
    {
      Board board = new Board(Media("Standard_20_brd.bmp"), Media("Standard_20_pcs.bmp"));
      Rules position = new Rules();
      position.LoadFEN(fen);
      board.Position = position;
      return board;
    }

    [Fact]
    public void BoardMoveByMouseAndMarkers()
    {
      Board board = NewBoard("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1");
      Move made = Move.NullMove;
      board.MoveMade += delegate(object s, MoveMadeEventArgs e) { made = e.UserMove; };
      ClickSquare(board, "e2");
      // e2 to e5 is not a legal pawn move, so nothing is reported; the next click on e4 still
      // yields e2e4, so the e2 selection survives the bad target.
      ClickSquare(board, "e5");
      Assert.True(made.IsNull);
      ClickSquare(board, "e4");
      Assert.Equal("e2e4", made.AsFlashString);
      Assert.StartsWith("rnbqkbnr/pppppppp/8/8/4P3/8/PPPP1PPP/RNBQKBNR b", board.Position.EPD);

      board.Markers = new Marker[] { new CellMarker(CellMarkerType.Rect, MarkerColor.Red, 0x00) };
      Bitmap painted = Paint(board);
      // Pixel (1, 150) lies in the left column of the bottom-left square and must carry the red of
      // the rectangle marker.
      Assert.Equal(Color.Red.ToArgb(), painted.GetPixel(1, 150).ToArgb());

      Move reply = board.Position.FlashStringToMove("e7e5");
      board.MakeMove(reply, true);
      painted = Paint(board);
      // Pixel (90, 50) lies in e6, between the e7 and e5 squares of black's reply, and must be
      // yellow after MakeMove.
      Assert.Equal(Color.Yellow.ToArgb(), painted.GetPixel(90, 50).ToArgb());
    }

    [Fact]
    public void BoardPromotionPicker()
    {
      // Only the kings and a white pawn on e7, so e7 to e8 is a promotion.
      Board board = NewBoard("8/4P3/8/8/8/k7/8/K7 w - - 0 1");
      Move made = Move.NullMove;
      board.MoveMade += delegate(object s, MoveMadeEventArgs e) { made = e.UserMove; };
      ClickSquare(board, "e7");
      ClickSquare(board, "e8");
      // A promotion reports nothing until a piece is picked.
      Assert.True(made.IsNull);
      File.Delete("chess_planet.txt");
      Paint(board);
      // Painting with the picker open must not create chess_planet.txt in the working directory.
      Assert.False(File.Exists("chess_planet.txt"));
      // the picker: 4 squares of 20 in a frame of 98 x 38 centred on the 162 pixel board
      Click(board, 32 + 9 + 2 * 20 + 10, 62 + 9 + 10);
      Assert.Equal("e7e8r", made.AsFlashString);
      Assert.StartsWith("4R3/", board.Position.EPD);
    }

    [Fact]
    public void BoardAnimatesMove()
    {
      Board board = NewBoard("4k3/8/8/8/8/8/8/4K3 w - - 0 1");
      bool animated = false;
      board.MoveAnimated += delegate { animated = true; };
      board.AnimateMove(board.Position.FlashStringToMove("e1d2"));
      DateTime end = DateTime.Now.AddSeconds(10);
      // The move is checked only after MoveAnimated; messages are pumped for at most 10 seconds so
      // a stuck animation fails the assertion instead of hanging.
      while (!animated && DateTime.Now < end)
      {
        Application.DoEvents();
        System.Threading.Thread.Sleep(10);
      }
      Assert.True(animated);
      Assert.StartsWith("4k3/8/8/8/8/8/3K4/8 b", board.Position.EPD);

      // a new position while a move is animated: the old move is not made on it
      board.AnimateMove(board.Position.FlashStringToMove("e8e7"));
      Rules next = new Rules();
      next.LoadFEN("4k3/8/8/8/8/8/8/4K3 w - - 0 1");
      // Replacing Position mid-animation must drop the pending black move; one second of pumping
      // gives it time to land if it were still pending.
      board.Position = next;
      end = DateTime.Now.AddSeconds(1);
      while (DateTime.Now < end)
      {
        Application.DoEvents();
        System.Threading.Thread.Sleep(10);
      }
      Assert.StartsWith("4k3/8/8/8/8/8/8/4K3 w", board.Position.EPD);
    }

    /// <summary>
    /// Depth-first through nested children, returning the first control of type T or null.
    /// </summary>
    private static T Find<T>(Control parent) where T: Control
    {
      foreach (Control child in parent.Controls)
      {
        if (child is T)
          return (T)child;
        T found = Find<T>(child);
        if (found != null)
          return found;
      }
      return null;
    }

    [Fact]
    public void PositionSetupByClicks()
    {
      PositionSetup setup = new PositionSetup(Media("Standard_20_brd.bmp"), Media("Standard_20_pcs.bmp"),
        Media("Standard_40_brd.bmp"), Media("Standard_40_pcs.bmp"));
      Assert.StartsWith("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq", setup.EPD);
      setup.Clear();
      // After Clear the setup reports no EPD at all.
      Assert.Null(setup.EPD);

      SimpleBoard board = Find<SimpleBoard>(setup);
      BoardSelector selector = Find<BoardSelector>(setup);
      // Selector cells are 20 pixels; as the EPD below shows, column 6 of row 0 is the white king,
      // column 6 of row 1 (y = 30) the black king and column 4 of row 0 the white rook.
      Click(selector, 6 * 20 + 10, 10);
      Assert.Equal(Figures.WKing, selector.Selected);
      ClickSquare(board, "e1");
      Click(selector, 6 * 20 + 10, 30);
      ClickSquare(board, "e8");
      Click(selector, 4 * 20 + 10, 10);
      ClickSquare(board, "h1");
      Assert.StartsWith("4k3/8/8/8/8/8/8/4K2R w", setup.EPD);

      setup.SetInitial();
      Assert.StartsWith("rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq", setup.EPD);
    }

    [Fact]
    public void NotationShowsMovesAndSelectsByClick()
    {
      PGNReader game = new PGNReader();
      game.ReadPGN(System.Text.Encoding.ASCII.GetBytes("1. e4 e5 {good} 2. Nf3 Nc6 *\n"), new System.Collections.Generic.Dictionary<string, string>());
      Notation notation = new Notation();
      notation.Size = new Size(200, 150);
      notation.Gamer = game;
      notation.MaxCounter = game.MaxCounter;

      MoveElement nf3 = null;
      string text = "";
      // Concatenates every text element to look for the move number and the comment, and keeps the
      // element showing Nf3 as the click target.
      foreach (Element element in notation.Elements)
      {
        TextElement te = element as TextElement;
        if (te != null)
          text += te.Text + " ";
        if (element is MoveElement && ((MoveElement)element).Text.Contains("Nf3"))
          nf3 = (MoveElement)element;
      }
      Assert.Contains("1.e4", text);
      Assert.Contains("good", text);
      Assert.NotNull(nf3);

      Rectangle bounds = nf3.Bounds;
      // A press at the centre of Nf3's bounds must select it both by counter and as the list's
      // selected element.
      Invoke(notation, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2, 0));
      Assert.Equal(nf3.Counter, notation.SelectedCounter);
      Assert.Same(nf3, notation.Elements.SelectedElement);

      // a full line, then a word wider than a whole line: it is broken on the next lines
      using (Bitmap bitmap = new Bitmap(10, 10))
      using (Graphics g = Graphics.FromImage(bitmap))
      {
        TextElement wide = new TextElement(new string('w', 40), new Point(100, 2), g, Notation.regularFont, Notation.commentBrush, 2, 100);
        // The bottom must fall below the start y of 2 plus two heights of one "w", so the word
        // spans more than two lines.
        Assert.True(wide.Bounds.Bottom > 2 + 2 * g.MeasureString("w", Notation.regularFont).Height);
      }
    }

    [Fact]
    public void ImageButtonClick()
    {
      using (Form form = new Form())
      {
        ImageButton button = new ImageButton();
        button.Image = new Bitmap(Media("Standard_20_brd.bmp"));
        form.Controls.Add(button);
        form.Show();
        int clicks = 0;
        button.Click += delegate { clicks++; };
        // WndProc is called with raw press and release messages, so Click comes from the button's
        // own message handling rather than from OnClick.
        MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
        // The point packs y in the high 16 bits and x in the low 16 bits, here (5, 5).
        IntPtr point = (IntPtr)((5 << 16) | 5);
        object[] down = { Message.Create(button.Handle, 0x0201, (IntPtr)1, point) };
        object[] up = { Message.Create(button.Handle, 0x0202, IntPtr.Zero, point) };
        wndProc.Invoke(button, down);
        wndProc.Invoke(button, up);
        // One press and release pair must raise Click exactly once.
        Assert.Equal(1, clicks);
        // Painting afterwards must complete without throwing.
        Paint(button);
      }
    }
  }
}
