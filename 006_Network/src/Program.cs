/*
 * Stores the program folder and its Media subfolder, each ending in a separator, and an integer
 * screen scale before running MainForm.
 */
using System;
using System.Windows.Forms;
using System.Reflection;

namespace Rendario.Chess.PocketChessPlanet
{
  static class Program
  {
    public static string Path;
    public static string MediaPath;
    public static int ScaleFactor;

    [MTAThread]
    static void Main()
    {
      Path = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      Path += System.IO.Path.DirectorySeparatorChar;
      MediaPath = Path + "Media" + System.IO.Path.DirectorySeparatorChar;
      int min = Math.Min(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
      // Integer division: 480 gives 2, 320 gives 1, and below 240 gives 0.
      ScaleFactor = min / 240;
      Application.Run(new MainForm());
    }
  }
}
