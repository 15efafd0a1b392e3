// Stand-in for Microsoft.WindowsCE.Forms, the Pocket PC host's assembly, which desktop .NET and
// Mono do not have. It holds only what MainForm uses: the chat notification balloon, which here
// is configured but never shown (there is no Pocket PC shell to show it in).
using System;
using System.ComponentModel;

namespace Microsoft.WindowsCE.Forms
{
  /// <summary>
  /// Arguments of the BalloonChanged event.
  /// </summary>
  public class BalloonChangedEventArgs : EventArgs
  {
    private bool visible;

    public BalloonChangedEventArgs(bool visible)
    {
      this.visible = visible;
    }

    /// <summary>
    /// Whether the balloon is shown.
    /// </summary>
    public bool Visible
    {
      get { return visible; }
    }
  }

  public delegate void BalloonChangedEventHandler(object sender, BalloonChangedEventArgs e);

  /// <summary>
  /// A notification balloon of the Pocket PC shell.
  /// </summary>
  public class Notification : Component
  {
    private string caption = "";
    private string text = "";
    private int initialDuration;

    public string Caption
    {
      get { return caption; }
      set { caption = value; }
    }

    public string Text
    {
      get { return text; }
      set { text = value; }
    }

    /// <summary>
    /// Seconds the balloon stays shown.
    /// </summary>
    public int InitialDuration
    {
      get { return initialDuration; }
      set { initialDuration = value; }
    }

    public event BalloonChangedEventHandler BalloonChanged;
  }
}
