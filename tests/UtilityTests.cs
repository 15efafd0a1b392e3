/*
 * Checks the utility library one piece per test: AtomicTimer timing, attribute-driven settings
 * saved and loaded for two target objects sharing one file, time and text formatting, language
 * tables read from a comma-separated file, a per-user account file with custom user data, and
 * virtual forms swapping their controls on one host form. File-based tests write to a fresh name
 * in the temp folder and delete it when they finish.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Rendario.Utility;
using Xunit;

namespace Rendario.Tests
{
  /// <summary>
  /// L12: the utility library.
  /// </summary>
  public class UtilityTests
  {
    private static string TempFile()
    {
      // A GUID in N format gives 32 hex digits with no extension, so concurrent tests never share
      // a file.
      return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    }

    [Fact]
    public void AtomicTimerMeasuresASleep()
    {
      AtomicTimer timer = new AtomicTimer();
      timer.Start();
      Thread.Sleep(120);
      long ms = timer.Stop();
      // A 120 ms sleep must measure between 100 and 1000 ms, leaving room for timer resolution and
      // scheduling.
      Assert.InRange(ms, 100, 1000);
      Assert.True(timer.GetTick() > 0);
    }

    private class FirstTarget
    {
      /// <summary>
      /// Marked public fields and properties get their Default as soon as Options is built, as the
      /// asserts after construction show; the unmarked private backing field is left alone.
      /// </summary>
      [Options(Default = DayOfWeek.Monday)]
      public DayOfWeek day;
      [Options(Default = "anonymous")]
      public string name;
      private int count;
      [Options(Default = 3)]
      public int Count { get { return count; } set { count = value; } }
    }

    private class SecondTarget
    {
      private bool flag;
      [Options(Default = false)]
      public bool Flag { get { return flag; } set { flag = value; } }
      [Options(Default = "x")]
      public string name;
      [Options]
      public string note;
    }

    [Fact]
    public void OptionsSaveAndLoadTwoTargets()
    {
      string file = TempFile();
      FirstTarget first = new FirstTarget();
      SecondTarget second = new SecondTarget();
      Options options = new Options(file, first, second);
      Assert.Equal(DayOfWeek.Monday, first.day);
      Assert.Equal(3, first.Count);

      first.day = DayOfWeek.Friday;
      first.name = "player";
      first.Count = 42;
      second.Flag = true;
      second.name = "other";
      options.Save();

      FirstTarget first2 = new FirstTarget();
      SecondTarget second2 = new SecondTarget();
      // Fresh targets can only get these values from the file, so each assert proves a round trip
      // for the enum, string, int and bool members.
      new Options(file, first2, second2).Load();
      Assert.Equal(DayOfWeek.Friday, first2.day);
      Assert.Equal("player", first2.name);
      Assert.Equal(42, first2.Count);
      Assert.True(second2.Flag);
      Assert.Equal("other", second2.name);
      File.Delete(file);
    }

    [Fact]
    public void TimeStrings()
    {
      // 3665 s is 1 h, 1 min and 5 s; a negative count comes out as zero.
      Assert.Equal("1:01:05", Utils.SecondsToString(3665));
      Assert.Equal("0:00:00", Utils.SecondsToString(-5));
      // 5250 ms is under a minute and shows tenths, 0:05.2; 125000 ms shows minutes and seconds,
      // 2:05; 3605000 ms passes an hour and adds hours.
      Assert.Equal("0:05.2", Utils.MillisecondsToString(5250));
      Assert.Equal("2:05", Utils.MillisecondsToString(125000));
      Assert.Equal("1:00:05", Utils.MillisecondsToString(3605000));
      Assert.Equal(3665, Utils.StringToSeconds("1:01:05"));
      // Text that is not a number yields the supplied default.
      Assert.Equal(7, Utils.StrToIntDef("x", 7));

      // a name a pixel too wide is shortened, whatever its average character width
      using (Bitmap bitmap = new Bitmap(10, 10))
      using (Graphics g = Graphics.FromImage(bitmap))
      using (Font font = new Font("Tahoma", 9, FontStyle.Regular))
      {
        string name = "Kasparov, Garry - Karpov, Anatoly; World Championship Match";
        int width = (int)g.MeasureString(name, font).Width;
        // One pixel less than the measured width forces shortening, which must end in "...".
        Assert.EndsWith("...", Utils.DottedString(name, g, font, width - 1));
      }
    }

    [Fact]
    public void LocaleManagerTranslatesAndSwitches()
    {
      string file = TempFile();
      // The first line names the languages; each later line maps a key to one value per language
      // in that order, and Only has an empty RUS cell.
      File.WriteAllText(file, "ENG,RUS\nHello=Hello,Привет\nOnly=Only,\n", Encoding.UTF8);
      LocaleManager locale = new LocaleManager(file);
      int changes = 0;
      locale.LanguageChanged += delegate { changes++; };
      Assert.Equal("ENG", locale.ActiveLanguage);
      locale.ActiveLanguage = "RUS";
      Assert.Equal(1, changes);
      Assert.Equal("Привет", locale["Hello"]);
      // The empty cell still reads back as Only, and a key with no line reads back as itself.
      Assert.Equal("Only", locale["Only"]);
      Assert.Equal("Missing", locale["Missing"]);
      File.Delete(file);

      // Without a file there are no languages, so setting RUS leaves ActiveLanguage null.
      LocaleManager none = new LocaleManager(null);
      none.ActiveLanguage = "RUS";
      Assert.Null(none.ActiveLanguage);
    }

    private class UserData: IUserData
    {
      public int Score;
      /// <summary>
      /// LoadFrom must read exactly what SaveTo wrote, here one Int32, or the records after it
      /// would be misread.
      /// </summary>
      public void LoadFrom(BinaryReader br) { Score = br.ReadInt32(); }
      public void SaveTo(BinaryWriter bw) { bw.Write(Score); }
    }

    private class AccountManager: AccountManagerBase
    {
      /// <summary>
      /// Users are loaded in the constructor, so a second instance on the same file sees what the
      /// first stored.
      /// </summary>
      public AccountManager(string file): base(file) { LoadUsers(); }
      protected override IUserData CreateEmptyUserDataObject() { return new UserData(); }
    }

    [Fact]
    public void AccountManagerSavesAndReloadsUsers()
    {
      string file = TempFile();
      AccountManager accounts = new AccountManager(file);
      accounts.AddUser("anna");
      accounts.ActiveUser = "anna";
      accounts.ActiveUserData = new UserData { Score = 17 };

      // No explicit save is made, so setting ActiveUserData is expected to reach the file at once.
      AccountManager reloaded = new AccountManager(file);
      Assert.True(reloaded.UserExists("anna"));
      Assert.Equal(new string[] { "anna" }, reloaded.Names);
      reloaded.ActiveUser = "anna";
      Assert.Equal(17, ((UserData)reloaded.ActiveUserData).Score);
      // An unknown name leaves no active user.
      reloaded.ActiveUser = "nobody";
      Assert.Null(reloaded.ActiveUser);
      File.Delete(file);
    }

    [Fact]
    public void VirtualFormManagerSwitchesPages()
    {
      using (Form host = new Form())
      {
        VirtualFormManager manager = new VirtualFormManager(host);
        VirtualForm first = new VirtualForm(manager);
        VirtualForm second = new VirtualForm(manager);
        Button a = new Button();
        Button b = new Button();
        first.AddControl(a);
        second.AddControl(b);
        first.Caption = "First";

        // Showing a virtual form puts its controls on the host, sets the host's caption and makes
        // it the manager's active form.
        first.Show();
        Assert.Same(first, manager.ActiveForm);
        Assert.Equal("First", host.Text);
        Assert.True(host.Controls.Contains(a));
        Assert.False(host.Controls.Contains(b));

        // With first as parent, showing second swaps its controls in, and closing it restores
        // first's controls and first as the active form.
        second.Parent = first;
        second.Show();
        Assert.False(host.Controls.Contains(a));
        Assert.True(host.Controls.Contains(b));

        second.Close();
        Assert.Same(first, manager.ActiveForm);
        Assert.True(host.Controls.Contains(a));
        Assert.False(host.Controls.Contains(b));
      }
    }
  }
}
