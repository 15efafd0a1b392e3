/*
 * Drives the whole program from the tests: StartProgram runs the assembly's entry point on a
 * background thread, WaitForForm polls Application.OpenForms until a form of the wanted type is
 * visible, and OnUI runs reads and writes on the thread that owns a form. Private fields and
 * handlers are reached by reflection through Field, SetField and Call. The startup test seeds
 * options.dat beside the assembly, then checks what the program left in that file once its thread
 * has ended. Each program test ends by cancelling the login dialog and waiting up to 20 seconds
 * for the program thread to finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Rendario.Chess.PocketChessPlanet;
using Xunit;

namespace Rendario.Tests
{
  /// <summary>
  /// P1, P8, P12-P14: the program starts, the games list's sort, layouts and languages.
  /// </summary>
  public class ProgramTests
  {
    /// <summary>
    /// Folder of the program's assembly, where options.dat is read and written.
    /// </summary>
    private static string Folder
    {
      get { return Path.GetDirectoryName(typeof(MainForm).Assembly.Location); }
    }

    private static object Field(object target, string name)
    {
      // GetField returns null for an unknown or public name, so a misspelt field ends in a
      // NullReferenceException here.
      return target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    private static void SetField(object target, string name, object value)
    {
      target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    private static object Call(object target, string name, params object[] args)
    {
      // Only non-public instance methods are found, so handlers must keep that visibility for Call
      // to reach them.
      return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }

    internal static T WaitForForm<T>() where T: Form
    {
      // Polls every 50 ms for up to 20 seconds, then throws a TimeoutException carrying the form
      // type's name.
      DateTime end = DateTime.Now.AddSeconds(20);
      while (DateTime.Now < end)
      {
        try
        {
          // A created handle is required as well as visibility, because OnUI's Control.Invoke
          // needs a handle on the form returned.
          foreach (Form form in Application.OpenForms)
            if (form is T && form.IsHandleCreated && form.Visible)
              return (T)form;
        }
        catch (InvalidOperationException)
        {
          // the program's thread changed the list while we read it
        }
        Thread.Sleep(50);
      }
      throw new TimeoutException(typeof(T).Name);
    }

    internal static object OnUI(Control control, Func<object> action)
    {
      // Invoke runs the delegate synchronously on the thread that created the control's handle and
      // hands back its result; the forms belong to the program thread, so touching them straight
      // from the test thread would be a cross-thread call.
      return control.Invoke(action);
    }

    /// <summary>
    /// Starts the program as its exe does, on a thread of its own.
    /// </summary>
    internal static Thread StartProgram()
    {
      // The entry point gets no arguments, so it must take none for this call to work.
      Thread thread = new Thread(delegate() { typeof(MainForm).Assembly.EntryPoint.Invoke(null, null); });
      // Background, so a program that never exits cannot keep the test process alive.
      thread.IsBackground = true;
      thread.Start();
      return thread;
    }

    private static Dictionary<string, string> ReadOptions(string file)
    {
      Dictionary<string, string> values = new Dictionary<string, string>();
      // Each record is an Int32 followed by two length-prefixed strings, stored under
      // "number.key"; for example 1, Login gives "1.Login". A repeated key keeps its last value.
      using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
        while (reader.BaseStream.Position < reader.BaseStream.Length)
          values[reader.ReadInt32() + "." + reader.ReadString()] = reader.ReadString();
      return values;
    }

    [Fact]
    public void ProgramStartsWithLoginAndSavesOptions()
    {
      string options = Path.Combine(Folder, "options.dat");
      using (BinaryWriter writer = new BinaryWriter(File.Create(options)))
      {
        // Written in the layout ReadOptions parses: number 0 for the sort setting, number 1 for
        // the login fields.
        writer.Write(0); writer.Write("playerSort"); writer.Write("NameDesc");
        writer.Write(1); writer.Write("Login"); writer.Write("anna");
        writer.Write(1); writer.Write("Password"); writer.Write("secret");
        writer.Write(1); writer.Write("SavePassword"); writer.Write("False");
      }

      Thread program = StartProgram();
      LoginForm login = WaitForForm<LoginForm>();
      MainForm main = WaitForForm<MainForm>();
      Assert.Equal("anna", OnUI(login, delegate { return login.Login; }));
      XMLClient client = (XMLClient)Field(main, "client");
      Assert.Equal("127.0.0.1", client.IP);
      Assert.Equal(8484, client.Port);

      bool landscape = Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height;
      Control tabs = (Control)Field(main, "tabControl");
      Assert.Equal(landscape ? 320 : 240, OnUI(main, delegate { return tabs.Width; }));

      // The test expects cancelling the login dialog to end the program thread.
      OnUI(login, delegate { login.DialogResult = DialogResult.Cancel; return null; });
      Assert.True(program.Join(20000));

      Dictionary<string, string> saved = ReadOptions(options);
      Assert.Equal("anna", saved["1.Login"]);
      // With SavePassword set to False the password comes back empty, while the login and the sort
      // setting keep their seeded values.
      Assert.Equal("", saved["1.Password"]);
      Assert.Equal("NameDesc", saved["0.playerSort"]);
    }

    /// <summary>
    /// Only White's name and rating vary; Black's fields are the same in every game, so White's
    /// columns alone decide the order.
    /// </summary>
    private static Game NewGame(string white, string whiteRating)
    {
      Game game = new Game();
      game.White = white;
      game.Black = "b";
      game.WhiteRating = whiteRating;
      game.BlackRating = "0";
      return game;
    }

    /// <summary>
    /// Joins one sub-item column over all rows with single spaces, e.g. "2500 1500 900".
    /// </summary>
    private static string Column(ListView view, int column)
    {
      string text = "";
      foreach (ListViewItem item in view.Items)
        text += item.SubItems[column].Text + " ";
      return text.Trim();
    }

    [Fact]
    public void GamesListSortsByColumn()
    {
      // Without options.dat the program starts from defaults, so no saved setting can affect the
      // order.
      File.Delete(Path.Combine(Folder, "options.dat"));
      Thread program = StartProgram();
      LoginForm login = WaitForForm<LoginForm>();
      MainForm main = WaitForForm<MainForm>();
      ListView gamesView = (ListView)Field(main, "gamesView");

      OnUI(main, delegate
      {
        Game[] games = { NewGame("zoe", "1500"), NewGame("adam", "2500"), NewGame("mia", "900") };
        SetField(main, "games", games);
        // Ratings go in as 1500, 2500, 900; a click on column 1 must leave them in descending
        // order, 2500 1500 900.
        Call(main, "gamesView_ColumnClick", gamesView, new ColumnClickEventArgs(1));
        Assert.Equal("2500 1500 900", Column(gamesView, 1));
        return null;
      });

      OnUI(login, delegate { login.DialogResult = DialogResult.Cancel; return null; });
      Assert.True(program.Join(20000));
    }

    [Fact]
    public void EnglishAndRussianTexts()
    {
      // Suffix is static state shared by all tests, so it is restored in finally even when an
      // assertion fails.
      string suffix = Language.Suffix;
      try
      {
        Language.Suffix = "ENG";
        Assert.Equal("Exit", Language.Get("exit"));
        Language.Suffix = "RUS";
        Assert.Equal("Выход", Language.Get("exit"));
        // A key with no entry returns the key itself.
        Assert.Equal("unknownKey", Language.Get("unknownKey"));
      }
      finally
      {
        Language.Suffix = suffix;
      }
    }
  }
}
