/*
 * Drives the real client end to end. Each test instance starts a ChessPlanetServer on the default
 * port and runs the program on a thread of its own. It then works the program's forms through
 * reflection on their private fields and handlers, marshalled onto the UI thread with Invoke or
 * BeginInvoke. Peer objects open extra XMLClient connections to the same server and buffer each
 * incoming message, so a test can wait for a named message and check its attributes. Nearly every
 * step polls through RunningProgram.Wait, so assertions run only once the program or peer has
 * reached the expected state.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Rendario.Chess.PocketChessPlanet;
using Rendario.Chess.PocketChessPlanet.Server;
using Rendario.Controls;
using Xunit;

namespace Rendario.Tests
{
  /// <summary>
  /// The program (Program.Main on a thread of its own) and its forms. Mono's Windows Forms
  /// keeps one UI thread safe only, so a test runs one program at a time.
  /// </summary>
  public class RunningProgram
  {
    public MainForm Main;
    public LoginForm Login;
    /// <summary>
    /// The thread running Program.Main; Close joins it to prove the program really ended.
    /// </summary>
    public Thread Thread;

    /// <summary>
    /// Waits for the main form first and then the login form, so a RunningProgram is handed out
    /// only when both can be reached.
    /// </summary>
    public static RunningProgram Start()
    {
      RunningProgram program = new RunningProgram();
      program.Thread = ProgramTests.StartProgram();
      program.Main = ProgramTests.WaitForForm<MainForm>();
      program.Login = ProgramTests.WaitForForm<LoginForm>();
      return program;
    }

    /// <summary>
    /// Overload without diagnostics: on time-out the TimeoutException carries an empty message.
    /// </summary>
    public static void Wait(Func<bool> condition)
    {
      Wait(condition, delegate { return ""; });
    }

    /// <summary>
    /// Waits for the condition; on time-out says what state shows instead.
    /// </summary>
    public static void Wait(Func<bool> condition, Func<string> state)
    {
      // The deadline is fixed once on entry and the condition is polled every 50 ms. state() is
      // only called after a failed poll past 20 seconds, so the message describes the latest
      // state.
      DateTime end = DateTime.Now.AddSeconds(20);
      while (!condition())
      {
        if (DateTime.Now > end)
          throw new TimeoutException(state());
        Thread.Sleep(50);
      }
    }

    /// <summary>
    /// Reads a private instance field of MainForm by name, on the UI thread. A misspelled name
    /// gives a null FieldInfo, so the call fails rather than returning null.
    /// </summary>
    public object Field(string name)
    {
      return OnUI(delegate { return Main.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Main); });
    }

    /// <summary>
    /// Invoke blocks the test thread until the delegate has run on the UI thread, then passes back
    /// its result. Every read of control state goes through here because controls belong to the
    /// program's thread.
    /// </summary>
    public object OnUI(Func<object> action)
    {
      return Main.Invoke(action);
    }

    /// <summary>
    /// Taps a button of the main form, on its tab page.
    /// </summary>
    public void Click(string field)
    {
      // BeginInvoke rather than Invoke, because the click may open a modal message box or dialog.
      // Invoke would then not return until that box closed, and the test could never answer it.
      Main.BeginInvoke((Func<object>)delegate
      {
        Button button = (Button)Main.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Main);
        // Selects each enclosing tab page, so the button is on a shown page when PerformClick
        // runs.
        for (Control c = button; c != null; c = c.Parent)
          if (c is TabPage)
            ((TabControl)c.Parent).SelectedTab = (TabPage)c;
        button.PerformClick();
        return null;
      });
    }

    /// <summary>
    /// Fills the login form and clicks one of its buttons by field name (guestButton or enterButton
    /// here). It is queued with BeginInvoke because the click may raise a message box, such as a
    /// wrong-password notice.
    /// </summary>
    public void EnterAs(string buttonField, string login, string password)
    {
      Main.BeginInvoke((Func<object>)delegate
      {
        Login.Login = login;
        Login.Password = password;
        ((Button)Login.GetType().GetField(buttonField, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Login)).PerformClick();
        return null;
      });
    }

    /// <summary>
    /// Text of any named control of the main form, read on the UI thread.
    /// </summary>
    public string Text(string field)
    {
      return (string)OnUI(delegate { return ((Control)Main.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Main)).Text; });
    }

    /// <summary>
    /// Login state is inferred from the visibility of the main form's tabControl.
    /// </summary>
    public bool LoggedIn
    {
      get { return (bool)OnUI(delegate { return ((Control)Field("tabControl")).Visible; }); }
    }

    /// <summary>
    /// Forms already handed out by WaitForDialog. Skipping them keeps a message box that is still
    /// closing from being returned again when the next one is awaited.
    /// </summary>
    private List<Form> answered = new List<Form>();

    /// <summary>
    /// Waits for a form of the program that is shown, found on its UI thread.
    /// </summary>
    public T WaitForDialog<T>(Func<Form, bool> match) where T: Form
    {
      T found = null;
      Wait(delegate
      {
        found = (T)OnUI(delegate
        {
          // Returns the first visible, unanswered match. The cast to T is made on the test thread,
          // so match must accept only forms of type T.
          foreach (Form f in Application.OpenForms)
            if (match(f) && f.Visible && !answered.Contains(f))
              return f;
          return null;
        });
        return found != null;
      });
      // Recorded before returning, so later calls skip this form even while it stays visible.
      answered.Add(found);
      return found;
    }

    /// <summary>
    /// Waits for a message box, answers it and returns its text.
    /// </summary>
    public string AnswerMessageBox(DialogResult answer)
    {
      // Message boxes are recognised by the type name MessageBoxForm, and their text is read from
      // the private msgbox_text field. Both belong to the Windows Forms implementation in use, not
      // to the program.
      Form box = WaitForDialog<Form>(delegate(Form f) { return f.GetType().Name == "MessageBoxForm"; });
      string message = (string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box);
      // Setting DialogResult on the UI thread closes the modal box and makes its Show call return
      // answer. The text is returned without waiting for the box to disappear.
      box.BeginInvoke((Func<object>)delegate { box.DialogResult = answer; return null; });
      return message;
    }

    /// <summary>
    /// Closing is only queued while the thread is alive. A visible login form is cancelled,
    /// otherwise the main form is closed. In every case the program thread must end within 20
    /// seconds or the assertion fails.
    /// </summary>
    public void Close()
    {
      if (Thread.IsAlive)
        Main.BeginInvoke((Func<object>)delegate
        {
          if (Login.Visible)
            Login.DialogResult = DialogResult.Cancel;
          else
            Main.Close();
          return null;
        });
      Assert.True(Thread.Join(20000));
    }
  }

  /// <summary>
  /// A second client: the program's XMLClient, with what it receives.
  /// </summary>
  public class Peer
  {
    /// <summary>
    /// Connects to the local server on its default port, the one the test class starts.
    /// </summary>
    public XMLClient Client = new XMLClient("127.0.0.1", ChessPlanetServer.DefaultPort);
    public string Login;
    /// <summary>
    /// Every message received, in arrival order, until WaitFor takes it out. It is guarded by its
    /// own lock because the handler may run off the test thread.
    /// </summary>
    private List<IncomingMessage> received = new List<IncomingMessage>();

    public Peer()
    {
      // The handler is attached before Connect, so nothing arriving right after connecting is
      // missed.
      Client.OnMessageReceived += delegate(IncomingMessage m) { lock (received) received.Add(m); };
      Assert.True(Client.Connect());
      // Handshake: the connect message with client version and language, then the server's connect
      // reply is awaited.
      Client.SendMessage(new ConnectOutgoingMessage(ClientVersion.Version, ClientVersion.Language));
      WaitFor("connect");
    }

    /// <summary>
    /// Logs in as a guest and keeps the login the server assigns from loginok. The tests expect
    /// guests numbered by login order, e.g. guest1 for the first.
    /// </summary>
    public static Peer Guest()
    {
      Peer peer = new Peer();
      peer.Client.SendMessage(new GuestOutgoingMessage());
      peer.Login = peer.WaitFor("loginok")["login"];
      return peer;
    }

    public void Send(OutgoingMessage message)
    {
      Client.SendMessage(message);
    }

    /// <summary>
    /// Takes the first message of that name (and attribute value) that has come or comes.
    /// </summary>
    public IncomingMessage WaitFor(string name, string attribute = null, string value = null)
    {
      // Each poll searches the buffer under the lock. Find takes the earliest match, and the match
      // is removed, so a second WaitFor for the same name needs a new message. Remove(null) after
      // a miss leaves the list as it was.
      IncomingMessage found = null;
      RunningProgram.Wait(delegate
      {
        lock (received)
        {
          // With an attribute given, only messages whose attribute equals value match. For
          // example, WaitFor("chall", "kind", "seek") passes over a personal challenge.
          found = received.Find(delegate(IncomingMessage m) { return m != null && m.Name == name && (attribute == null || m[attribute] == value); });
          received.Remove(found);
        }
        return found != null;
      }, delegate { return "no " + name + " for " + Login; });
      return found;
    }
  }

  /// <summary>
  /// P2, P3, P5-P11: the program against the stand-in server, with a second client.
  /// </summary>
  public class ClientServerTests : IDisposable
  {
    private ChessPlanetServer server = new ChessPlanetServer();
    private RunningProgram program;
    private List<Peer> peers = new List<Peer>();

    /// <summary>
    /// Deletes options.dat next to the program assembly so every run starts without saved options.
    /// The server is started before the program is launched.
    /// </summary>
    public ClientServerTests()
    {
      System.IO.File.Delete(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "options.dat"));
      server.Start(ChessPlanetServer.DefaultPort);
      program = RunningProgram.Start();
    }

    /// <summary>
    /// The program is closed before peers disconnect. The server is stopped in finally, so a
    /// failing close or disconnect still frees the port for the next test's constructor.
    /// </summary>
    public void Dispose()
    {
      try
      {
        program.Close();
        foreach (Peer peer in peers)
          peer.Client.Disconnect();
      }
      finally
      {
        server.Stop();
      }
    }

    /// <summary>
    /// Registers the peer so Dispose disconnects it.
    /// </summary>
    private Peer Guest()
    {
      Peer peer = Peer.Guest();
      peers.Add(peer);
      return peer;
    }

    /// <summary>
    /// Logs the program in as a guest and waits until the main tabs are visible.
    /// </summary>
    private void EnterAsGuest()
    {
      program.EnterAs("guestButton", "", "");
      RunningProgram.Wait(delegate { return program.LoggedIn; });
    }

    private ListView View(string field)
    {
      return (ListView)program.Field(field);
    }

    /// <summary>
    /// Joins one column of every row with single spaces, read in one UI call. An empty list gives
    /// "", which WaitRows uses to wait for a cleared list.
    /// </summary>
    private string Rows(string field, int column)
    {
      return (string)program.OnUI(delegate
      {
        List<string> rows = new List<string>();
        foreach (ListViewItem item in View(field).Items)
          rows.Add(item.SubItems[column].Text);
        return string.Join(" ", rows.ToArray());
      });
    }

    /// <summary>
    /// Waits for an exact match, including display order; a time-out reports what the column showed
    /// instead.
    /// </summary>
    private void WaitRows(string field, int column, string rows)
    {
      RunningProgram.Wait(delegate { return Rows(field, column) == rows; }, delegate { return field + ": " + Rows(field, column); });
    }

    /// <summary>
    /// Selects the first row of a list whose column shows the text, as a tap on it does.
    /// </summary>
    private void Select(string view, int column, string text)
    {
      // Padding both sides with spaces matches whole cells only, so waiting for guest1 is not
      // satisfied by guest11.
      RunningProgram.Wait(delegate { return (" " + Rows(view, column) + " ").Contains(" " + text + " "); },
        delegate { return view + ": " + Rows(view, column); });
      program.OnUI(delegate
      {
        // Only the first matching row is selected, and earlier selections are not cleared.
        foreach (ListViewItem item in View(view).Items)
          if (item.SubItems[column].Text == text)
          {
            item.Selected = true;
            break;
          }
        return null;
      });
    }

    /// <summary>
    /// Calls the private column-click handler directly with a null sender, in place of a header
    /// click on that column. It runs synchronously, so the new order can be read right after.
    /// </summary>
    private void ColumnClick(string handler, int column)
    {
      program.OnUI(delegate
      {
        return program.Main.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
          .Invoke(program.Main, new object[] { null, new ColumnClickEventArgs(column) });
      });
    }

    /// <summary>
    /// Raises toolBar_ButtonClick for the named ToolBarButton field. It is queued because draw,
    /// abort or resign may open a message box. The program.Field calls inside already run on the UI
    /// thread, where Invoke runs its delegate directly.
    /// </summary>
    private void Toolbar(string button)
    {
      program.Main.BeginInvoke((Func<object>)delegate
      {
        program.Main.GetType().GetMethod("toolBar_ButtonClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(program.Main,
          new object[] { program.Field("toolBar"), new ToolBarButtonClickEventArgs((ToolBarButton)program.Field(button)) });
        return null;
      });
    }

    /// <summary>
    /// Shows a tab (0 players, 2 games) and taps the toolbar's refresh.
    /// </summary>
    private void Refresh(int tab)
    {
      // The tab is selected synchronously, so it is in place before the queued refresh click runs.
      program.OnUI(delegate { ((TabControl)program.Field("tabControl")).SelectedIndex = tab; return null; });
      Toolbar("tbRefreshButton");
    }

    /// <summary>
    /// Null until the program opens a game, and null again after tbCloseButton closes it.
    /// </summary>
    private Game OpenedGame
    {
      get { return (Game)program.Field("openedGame"); }
    }

    /// <summary>
    /// The seek/challenge controls count as open when sendChallengeButton is visible.
    /// </summary>
    private bool SeekControlsOpen
    {
      get { return (bool)program.OnUI(delegate { return ((Control)program.Field("sendChallengeButton")).Visible; }); }
    }

    /// <summary>
    /// The program challenges the peer from the players list, with the colour of the combo's index
    /// (0 auto, 1 white, 2 black); the peer accepts.
    /// </summary>
    private IncomingMessage StartGame(Peer peer, int color)
    {
      Refresh(0);
      Select("playersView", 1, peer.Login);
      program.Click("challengeButton");
      // challengeButton only opens the controls; waiting ensures colorCombo is shown before its
      // index is set.
      RunningProgram.Wait(delegate { return SeekControlsOpen; });
      program.OnUI(delegate { ((ComboBox)program.Field("colorCombo")).SelectedIndex = color; return null; });
      program.Click("sendChallengeButton");
      // The peer accepts with the id of the personal challenge it received (kind chall), not a
      // seek.
      peer.Send(new AcceptChallengeOutgoingMessage(peer.WaitFor("chall", "kind", "chall")["id"]));
      // Both sides must see the game: the program's openedGame, then the peer's opengame. The
      // latter is returned so callers can take the game id.
      RunningProgram.Wait(delegate { return OpenedGame != null; });
      return peer.WaitFor("opengame");
    }

    private Board GameBoard
    {
      get { return (Board)program.Field("board"); }
    }

    private void WaitForOurMove()
    {
      // The program is taken as waiting for its move when the board is not Locked; both move
      // helpers wait for this first.
      RunningProgram.Wait(delegate { return !(bool)program.OnUI(delegate { return GameBoard.Locked; }); });
    }

    private static void BoardEvent(Board board, string handler, EventArgs args)
    {
      // Calls Control's protected On... method through reflection, so the board's overrides run as
      // they would for real input.
      typeof(Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(board, new object[] { args });
    }

    /// <summary>
    /// Taps the move's two squares on the program's board.
    /// </summary>
    private void MoveByMouse(string move)
    {
      WaitForOurMove();
      program.OnUI(delegate
      {
        Board board = GameBoard;
        // Squares map to cell centres. With cellSize 40 on a board that is not inverted, e2 gives
        // col 4 and row 1, so x = 4*40+20 = 180 and y = (7-1)*40+20 = 260. InvertBoard mirrors
        // both axes.
        int cell = (int)typeof(Board).GetField("cellSize", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(board);
        // i is 0 and then 2: source square, then target. Any promotion letter after the fourth
        // character is ignored.
        for (int i = 0; i < 4; i += 2)
        {
          int col = move[i] - 'a', row = move[i + 1] - '1';
          int x = (board.InvertBoard ? 7 - col : col) * cell + cell / 2;
          int y = (board.InvertBoard ? row : 7 - row) * cell + cell / 2;
          BoardEvent(board, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
          BoardEvent(board, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
        }
        return null;
      });
    }

    /// <summary>
    /// Types the move on the board's digit keys: file and rank of each square.
    /// </summary>
    private void MoveByKeys(string move)
    {
      WaitForOurMove();
      program.OnUI(delegate
      {
        // Each of the first four characters becomes a digit key. Files a-h map to D1-D8 and ranks
        // 1-8 to D1-D8, so g2g4 is typed as 7 2 7 4.
        foreach (char c in move.Substring(0, 4))
          BoardEvent(GameBoard, "OnKeyDown", new KeyEventArgs(Keys.D1 + (c >= 'a' ? c - 'a' : c - '1')));
        return null;
      });
    }

    private static void PeerMove(Peer peer, string game, string move)
    {
      // The peer's move is sent with 0 as the last argument. Waiting for the same mv to come back
      // to the peer confirms the server took the move before the test goes on.
      peer.Send(new MoveOutgoingMessage(game, move, 0));
      peer.WaitFor("move", "mv", move);
    }

    [Fact]
    public void RegisterThenLoginRefusedAndAccepted()
    {
      program.Main.BeginInvoke((Func<object>)delegate
      {
        ((Button)program.Login.GetType().GetField("registerButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(program.Login)).PerformClick();
        return null;
      });
      Form registration = program.WaitForDialog<Form>(delegate(Form f) { return f is Rendario.Player.RegisterForm; });
      registration.BeginInvoke((Func<object>)delegate
      {
        registration.Controls["loginBox"].Text = "anna";
        registration.Controls["passwordBox"].Text = "secret";
        ((Button)registration.Controls["okButton"]).PerformClick();
        return null;
      });
      Assert.Equal(Language.Get("registrationCompleted"), program.AnswerMessageBox(DialogResult.OK));
      // After registration, the login form is shown again with the new login filled in.
      RunningProgram.Wait(delegate { return (string)program.OnUI(delegate { return program.Login.Visible ? program.Login.Login : ""; }) == "anna"; });

      program.EnterAs("enterButton", "anna", "wrong");
      Assert.Equal("Wrong login or password", program.AnswerMessageBox(DialogResult.OK));
      RunningProgram.Wait(delegate { return (bool)program.OnUI(delegate { return program.Login.Visible; }); });
      program.EnterAs("enterButton", "anna", "secret");
      RunningProgram.Wait(delegate { return program.LoggedIn; });
      Assert.Contains("Welcome, anna", program.Text("chatBox"));

      // Logging out through the File menu returns to the login form. A guest peer then sees one
      // player, itself, so the logged-out program is no longer listed.
      program.Main.BeginInvoke((Func<object>)delegate { ((MenuItem)program.Main.GetType().GetField("miFileLogout", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(program.Main)).PerformClick(); return null; });
      RunningProgram.Wait(delegate { return (bool)program.OnUI(delegate { return program.Login.Visible; }); });
      Peer peer = Guest();
      peer.Send(new GetPlayersOutgoingMessage());
      Assert.Equal(1, ((GroupIncomingMessage)peer.WaitFor("players")).ChildMessages.Length);
    }

    [Fact]
    public void GuestSeesPlayersSortsAndChats()
    {
      Peer peer = Guest();
      EnterAsGuest();
      // The peer logged in first, so the program is guest2.
      Assert.Contains("Welcome, guest2", program.Text("chatBox"));
      WaitRows("playersView", 1, "guest1 guest2");
      Assert.Equal("2 online", program.Text("playersLabel"));

      // After two clicks on the login column the list reads guest2 guest1.
      ColumnClick("playersView_ColumnClick", 1);
      ColumnClick("playersView_ColumnClick", 1);
      Assert.Equal("guest2 guest1", Rows("playersView", 1));

      Peer late = Guest();
      Refresh(0);
      // The third guest shows up after a refresh of the players tab, placed in the order set by
      // the clicks.
      WaitRows("playersView", 1, "guest3 guest2 guest1");

      program.OnUI(delegate { ((Control)program.Field("chatEnterBox")).Text = "hello all"; return null; });
      program.Click("chatSendButton");
      // A shout reaches every peer; t1 carries the sender's login.
      Assert.Equal("hello all", peer.WaitFor("text", "kind", "shout")["msg"]);
      Assert.Equal("guest2", late.WaitFor("text", "kind", "shout")["t1"]);
      Assert.Contains("You shout: hello all", program.Text("chatBox"));

      // A tell addressed through sayToCombo. The quotes and angle bracket check that the text
      // reaches the peer unchanged through the XML messages.
      program.OnUI(delegate
      {
        ((Control)program.Field("chatEnterBox")).Text = "hi \"one\" <3";
        ((ComboBox)program.Field("sayToCombo")).Text = "guest1";
        return null;
      });
      program.Click("chatSendButton");
      Assert.Equal("hi \"one\" <3", peer.WaitFor("text", "kind", "tell")["msg"]);

      peer.Send(new TellOutgoingMessage("guest2", "hello two"));
      RunningProgram.Wait(delegate { return program.Text("chatBox").Contains("guest1 tells you: hello two"); }, delegate { return program.Text("chatBox"); });
    }

    [Fact]
    public void PlayersFilter()
    {
      // A registered player is created through raw messages: register, then log in with the same
      // credentials.
      Peer registered = new Peer();
      peers.Add(registered);
      registered.Send(new RegisterOutgoingMessage(new RegistrationData { Login = "boris", Password = "pw", Name = "", SecondName = "", LastName = "", Email = "", PublicEmail = "" }));
      registered.WaitFor("regok");
      registered.Send(new LoginOutgoingMessage("boris", "pw"));
      registered.WaitFor("loginok");
      EnterAsGuest();
      WaitRows("playersView", 1, "boris guest1");

      program.Click("filterButton");
      RunningProgram.Wait(delegate { return (bool)program.OnUI(delegate { return ((Control)program.Field("registeredButton")).Visible; }); });
      program.OnUI(delegate { ((RadioButton)program.Field("registeredButton")).Checked = true; return null; });
      program.Click("filterButton");
      WaitRows("playersView", 1, "boris");

      Refresh(0);
      // The list already shows the expected row, so a wait would pass at once. The fixed pause
      // gives the refresh time to arrive, and the filter must still hold afterwards.
      Thread.Sleep(600);
      Assert.Equal("boris", Rows("playersView", 1));
      Assert.Equal("1 online", program.Text("playersLabel"));

      program.Click("filterButton");
      program.OnUI(delegate
      {
        ((RadioButton)program.Field("allButton")).Checked = true;
        ((NumericUpDown)program.Field("minRatingBox")).Value = 1600;
        return null;
      });
      program.Click("filterButton");
      WaitRows("playersView", 1, "");
    }

    [Fact]
    public void SeeksAndChallenges()
    {
      Peer peer = Guest();
      EnterAsGuest();

      program.Click("addChallengeButton");
      RunningProgram.Wait(delegate { return SeekControlsOpen; });
      program.Click("sendChallengeButton");
      // The program's seek with default settings reaches the peer as kind seek with time 5.
      IncomingMessage seek = peer.WaitFor("chall", "kind", "seek");
      Assert.Equal("guest2", seek["login"]);
      Assert.Equal("5", seek["time"]);
      // Column 6 tells the kind of entry: own, seek or personal.
      Select("challengesView", 6, "own");
      program.Click("declineRemoveButton");
      Assert.Equal(seek["id"], peer.WaitFor("challremoved")["id"]);
      WaitRows("challengesView", 1, "");

      // An empty login makes this a seek: 3+2, colour Black.
      peer.Send(new ChallengeOutgoingMessage("", 3, 2, true, ChallengeColor.Black));
      Select("challengesView", 6, "seek");
      Assert.Equal("guest1", Rows("challengesView", 1));
      Assert.Equal("3+2", Rows("challengesView", 3));
      program.Click("declineRemoveButton");
      WaitRows("challengesView", 1, "");

      // A personal challenge of 1+0, which the list shows as bullet.
      peer.Send(new ChallengeOutgoingMessage("guest2", 1, 0, false, ChallengeColor.Auto));
      Select("challengesView", 6, "personal");
      Assert.Equal("bullet", Rows("challengesView", 2));
      program.Click("acceptButton");
      RunningProgram.Wait(delegate { return OpenedGame != null; });
      IncomingMessage opened = peer.WaitFor("opengame");
      // The peer asked for Auto and got white, so the program plays black. Its clock is 60000 ms,
      // the 1 minute of the challenge.
      Assert.Equal("white", opened["relation"]);
      Assert.Equal(Relation.Black, OpenedGame.Relation);
      Assert.True(OpenedGame.Playing);
      Assert.Equal(60000, OpenedGame.BlackClock);
      Assert.Equal(5, (int)program.OnUI(delegate { return ((TabControl)program.Field("tabControl")).TabPages.Count; }));
    }

    [Fact]
    public void PlayToMate()
    {
      Peer peer = Guest();
      EnterAsGuest();
      // Colour index 1 makes the program white.
      string id = StartGame(peer, 1)["id"];
      Assert.Equal(Relation.White, OpenedGame.Relation);

      // Fool's mate: the program's moves come once by mouse and once by keys, and the peer answers
      // with the mating line.
      MoveByMouse("f2f3");
      peer.WaitFor("move", "mv", "f2f3");
      PeerMove(peer, id, "e7e5");
      MoveByKeys("g2g4");
      peer.WaitFor("move", "mv", "g2g4");
      PeerMove(peer, id, "d8h4");

      Assert.Equal(Language.Get("blackmate"), program.AnswerMessageBox(DialogResult.OK));
      Assert.Equal("blackmate", peer.WaitFor("stopgame")["event"]);
      Assert.Equal("1. f3 e5 2. g4 Qh4# ", program.Text("notationBox"));
      Assert.Equal(Status.Finished, OpenedGame.Status);
      Assert.StartsWith("rnb1kbnr/pppp1ppp/8/4p3/6Pq/5P2/PPPPP2P/RNBQKBNR w", (string)program.OnUI(delegate { return GameBoard.Position.EPD; }));
      // After the game ends, the last move is highlighted with a LineMarker.
      object marker = program.OnUI(delegate { return typeof(Board).GetField("highlightMarker", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameBoard); });
      Assert.IsType<LineMarker>(marker);
      Assert.Matches(@"^\d+:\d\d", program.Text("topClockLabel"));
      Assert.Matches(@"^\d+:\d\d", program.Text("bottomClockLabel"));
    }

    [Fact]
    public void GamesListAndObserve()
    {
      // Two peers start a game and play e2e4 before the program even logs in.
      Peer white = Guest();
      Peer black = Guest();
      white.Send(new ChallengeOutgoingMessage(black.Login, 5, 0, false, ChallengeColor.White));
      black.Send(new AcceptChallengeOutgoingMessage(black.WaitFor("chall")["id"]));
      string id = white.WaitFor("opengame")["id"];
      PeerMove(white, id, "e2e4");
      EnterAsGuest();

      Refresh(2);
      // In the games list, column 2 holds white, column 4 black and column 5 the time control.
      Select("gamesView", 2, "guest1");
      Assert.Equal("guest2", Rows("gamesView", 4));
      Assert.Equal("5+0", Rows("gamesView", 5));
      program.Click("observeButton");
      RunningProgram.Wait(delegate { return OpenedGame != null; });
      Assert.Equal(Relation.Observe, OpenedGame.Relation);
      // Observing shows the current position, black to move after e4.
      Assert.StartsWith("rnbqkbnr/pppppppp/8/8/4P3/8/PPPP1PPP/RNBQKBNR b", (string)program.OnUI(delegate { return GameBoard.Position.EPD; }));

      PeerMove(black, id, "c7c5");
      RunningProgram.Wait(delegate { return program.Text("notationBox") == "1. e4 c5 "; }, delegate { return program.Text("notationBox"); });
      Assert.StartsWith("rnbqkbnr/pp1ppppp/8/2p5/4P3/8/PPPP1PPP/RNBQKBNR w", (string)program.OnUI(delegate { return GameBoard.Position.EPD; }));
    }

    [Fact]
    public void DrawAbortAndResign()
    {
      Peer peer = Guest();
      EnterAsGuest();

      // the program offers a draw, the peer declines; the peer offers one, the program declines it, then takes the next
      string id = StartGame(peer, 1)["id"];
      Toolbar("tbDrawButton");
      peer.WaitFor("draw");
      peer.Send(new DeclPropOutgoingMessage(id));
      MoveByMouse("e2e4");
      peer.WaitFor("move");
      peer.Send(new DrawOutgoingMessage(id));
      // drawOffered is the program's private flag that the peer's offer has arrived.
      RunningProgram.Wait(delegate { return (bool)program.Field("drawOffered"); });
      Toolbar("tbDeclineButton");
      peer.WaitFor("declprop");
      peer.Send(new DrawOutgoingMessage(id));
      RunningProgram.Wait(delegate { return (bool)program.Field("drawOffered"); });
      // With an offer pending, tbDrawButton accepts it rather than making a new offer.
      Toolbar("tbDrawButton");
      Assert.Equal(Language.Get("draw"), program.AnswerMessageBox(DialogResult.OK));
      Assert.Equal("draw", peer.WaitFor("stopgame")["event"]);
      Toolbar("tbCloseButton");
      RunningProgram.Wait(delegate { return OpenedGame == null; });

      id = StartGame(peer, 1)["id"];
      peer.Send(new AbortOutgoingMessage(id));
      RunningProgram.Wait(delegate { return (bool)program.Field("abortOffered"); });
      Toolbar("tbAbortButton");
      Assert.Equal(Language.Get("abort"), program.AnswerMessageBox(DialogResult.OK));
      Assert.Equal("abort", peer.WaitFor("stopgame")["event"]);
      Toolbar("tbCloseButton");
      RunningProgram.Wait(delegate { return OpenedGame == null; });

      // Colour index 2 makes the program black, so its resignation ends as blackresign.
      StartGame(peer, 2);
      Toolbar("tbResignButton");
      // Answering No leaves the game running; the second press answers Yes.
      Assert.Equal(Language.Get("wantToResign"), program.AnswerMessageBox(DialogResult.No));
      Assert.True(OpenedGame.Playing);
      Toolbar("tbResignButton");
      Assert.Equal(Language.Get("wantToResign"), program.AnswerMessageBox(DialogResult.Yes));
      Assert.Equal(Language.Get("blackresign"), program.AnswerMessageBox(DialogResult.OK));
      Assert.Equal("blackresign", peer.WaitFor("stopgame")["event"]);
      Assert.Equal(Status.Finished, OpenedGame.Status);
    }
  }
}
