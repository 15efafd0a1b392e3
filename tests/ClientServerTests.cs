using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Rendario.Chess.PocketChessPlanet;
using Rendario.Chess.PocketChessPlanet.Server;
using Xunit;

namespace Rendario.Tests
{
  /// <summary>
  /// A running copy of the program (Program.Main on a thread of its own) and its forms.
  /// </summary>
  public class RunningProgram
  {
    public MainForm Main;
    public LoginForm Login;
    public Thread Thread;

    private static List<Form> known = new List<Form>();

    public static RunningProgram Start()
    {
      RunningProgram program = new RunningProgram();
      program.Thread = ProgramTests.StartProgram();
      program.Main = WaitForNew<MainForm>();
      program.Login = WaitForNew<LoginForm>();
      return program;
    }

    private static T WaitForNew<T>() where T: Form
    {
      T form = null;
      Wait(delegate
      {
        foreach (Form f in Application.OpenForms)
          if (f is T && f.IsHandleCreated && f.Visible && !known.Contains(f))
            form = (T)f;
        return form != null;
      }, delegate
      {
        string all = typeof(T).Name + ":";
        foreach (Form f in Application.OpenForms)
          all += " " + f.GetType().Name + "/" + f.Visible + "/" + f.IsHandleCreated + "/" + known.Contains(f);
        return all;
      });
      known.Add(form);
      return form;
    }

    public static void Wait(Func<bool> condition)
    {
      Wait(condition, delegate { return ""; });
    }

    /// <summary>
    /// Waits for the condition; on time-out says what state shows instead.
    /// </summary>
    public static void Wait(Func<bool> condition, Func<string> state)
    {
      DateTime end = DateTime.Now.AddSeconds(20);
      while (!condition())
      {
        if (DateTime.Now > end)
          throw new TimeoutException(state());
        Thread.Sleep(50);
      }
    }

    public object Field(string name)
    {
      return OnUI(delegate { return Main.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Main); });
    }

    public object LoginField(string name)
    {
      return Login.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Login);
    }

    public object OnUI(Func<object> action)
    {
      return Main.Invoke(action);
    }

    /// <summary>
    /// Raises a control's Click as a tap on it does.
    /// </summary>
    public void Click(string field)
    {
      Main.BeginInvoke((Func<object>)delegate
      {
        Button button = (Button)Main.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Main);
        for (Control c = button; c != null; c = c.Parent)
          if (c is TabPage)
            ((TabControl)c.Parent).SelectedTab = (TabPage)c;
        button.PerformClick();
        return null;
      });
    }

    public void EnterAs(string buttonField, string login, string password)
    {
      Login.BeginInvoke((Func<object>)delegate
      {
        Login.Login = login;
        Login.Password = password;
        ((Button)LoginField(buttonField)).PerformClick();
        return null;
      });
    }

    public string Text(string field)
    {
      return (string)OnUI(delegate { return ((Control)Main.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Main)).Text; });
    }

    /// <summary>
    /// Waits for a message box of this program's, answers it and returns its text.
    /// </summary>
    public static string AnswerMessageBox(DialogResult answer)
    {
      Form box = null;
      Wait(delegate
      {
        foreach (Form f in Application.OpenForms)
          if (f.GetType().Name == "MessageBoxForm" && f.Visible && !known.Contains(f))
            box = f;
        return box != null;
      });
      known.Add(box);
      FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
      string message = (string)text.GetValue(box);
      box.BeginInvoke((Func<object>)delegate { box.DialogResult = answer; return null; });
      return message;
    }

    public void Close()
    {
      if (Thread.IsAlive)
        OnUI(delegate { Main.Close(); return null; });
      Thread.Join(20000);
    }

    public bool LoggedIn
    {
      get { return (bool)OnUI(delegate { return ((Control)Field("tabControl")).Visible; }); }
    }
  }

  /// <summary>
  /// P2, P3, P5-P11: programs against the stand-in server.
  /// </summary>
  public class ClientServerTests : IDisposable
  {
    private ChessPlanetServer server = new ChessPlanetServer();
    private List<RunningProgram> programs = new List<RunningProgram>();

    private RunningProgram Start()
    {
      RunningProgram program = RunningProgram.Start();
      programs.Add(program);
      return program;
    }

    public ClientServerTests()
    {
      System.IO.File.Delete(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(MainForm).Assembly.Location), "options.dat"));
      server.Start(ChessPlanetServer.DefaultPort);
    }

    public void Dispose()
    {
      foreach (RunningProgram program in programs)
        program.Close();
      server.Stop();
    }

    private static ListView View(RunningProgram program, string field)
    {
      return (ListView)program.Field(field);
    }

    private static string Rows(RunningProgram program, string field, int column)
    {
      return (string)program.OnUI(delegate
      {
        List<string> rows = new List<string>();
        foreach (ListViewItem item in View(program, field).Items)
          rows.Add(item.SubItems[column].Text);
        return string.Join(" ", rows.ToArray());
      });
    }

    private RunningProgram Guest()
    {
      RunningProgram program = Start();
      program.EnterAs("guestButton", "", "");
      RunningProgram.Wait(delegate { return program.LoggedIn; }, delegate { return programs.Count + " " + program.Login.Visible + " " + program.Text("chatBox"); });
      return program;
    }

    [Fact]
    public void GuestsSeePlayersSortAndChat()
    {
      RunningProgram first = Guest();
      RunningProgram second = Guest();
      Assert.Contains("Welcome, guest2", second.Text("chatBox"));
      RunningProgram.Wait(delegate { return Rows(second, "playersView", 1) == "guest1 guest2"; }, delegate { return Rows(second, "playersView", 1) + "|" + second.Text("playersLabel"); });

      second.OnUI(delegate { second.Main.GetType().GetMethod("playersView_ColumnClick", BindingFlags.Instance | BindingFlags.NonPublic)
        .Invoke(second.Main, new object[] { null, new ColumnClickEventArgs(1) }); return null; });
      second.OnUI(delegate { second.Main.GetType().GetMethod("playersView_ColumnClick", BindingFlags.Instance | BindingFlags.NonPublic)
        .Invoke(second.Main, new object[] { null, new ColumnClickEventArgs(1) }); return null; });
      Assert.Equal("guest2 guest1", Rows(second, "playersView", 1));

      first.OnUI(delegate { ((Control)first.Field("chatEnterBox")).Text = "hello all"; return null; });
      first.Click("chatSendButton");
      RunningProgram.Wait(delegate { return second.Text("chatBox").Contains("guest1 shouts: hello all"); }, delegate { return second.Text("chatBox") + "|" + first.Text("chatBox"); });
      Assert.Contains("You shout: hello all", first.Text("chatBox"));

      second.OnUI(delegate
      {
        ((Control)second.Field("chatEnterBox")).Text = "hi one";
        ((ComboBox)second.Field("sayToCombo")).Text = "guest1";
        return null;
      });
      second.Click("chatSendButton");
      RunningProgram.Wait(delegate { return first.Text("chatBox").Contains("guest2 tells you: hi one"); });
      Assert.DoesNotContain("hi one", Rows(second, "playersView", 1));
    }

    [Fact]
    public void RegisterThenLoginRefusedAndAccepted()
    {
      RunningProgram program = Start();
      program.Login.BeginInvoke((Func<object>)delegate { ((Button)program.LoginField("registerButton")).PerformClick(); return null; });
      Rendario.Player.RegisterForm registration = null;
      RunningProgram.Wait(delegate
      {
        foreach (Form f in Application.OpenForms)
          if (f is Rendario.Player.RegisterForm && f.Visible)
            registration = (Rendario.Player.RegisterForm)f;
        return registration != null;
      });
      registration.BeginInvoke((Func<object>)delegate
      {
        registration.Controls["loginBox"].Text = "anna";
        registration.Controls["passwordBox"].Text = "secret";
        ((Button)registration.Controls["okButton"]).PerformClick();
        return null;
      });
      Assert.Equal(Language.Get("registrationCompleted"), RunningProgram.AnswerMessageBox(DialogResult.OK));
      RunningProgram.Wait(delegate { return program.Login.Visible; });
      Assert.Equal("anna", program.Login.Invoke((Func<object>)delegate { return program.Login.Login; }));

      program.EnterAs("enterButton", "anna", "wrong");
      Assert.Equal("Wrong login or password", RunningProgram.AnswerMessageBox(DialogResult.OK));
      RunningProgram.Wait(delegate { return program.Login.Visible; });
      program.EnterAs("enterButton", "anna", "secret");
      RunningProgram.Wait(delegate { return program.LoggedIn; });
      Assert.Contains("Welcome, anna", program.Text("chatBox"));
    }
  }
}
