/*
 * Static helpers for formatting and parsing time strings, parsing integers with a fallback, and
 * shortening text to fit a pixel width.
 */
using System;
using System.Drawing;
using System.Text;

namespace Rendario.Utility
{
  /// <summary>
  /// Useful things collection
  /// </summary>
  public class Utils
  {
    /// <summary>
    /// Secs to HH:MM:SS
    /// </summary>
    public static string SecondsToString(int time)
    {
      if (time < 0)
        time = 0;
        
      // For 3725 seconds the hours are 1, the minutes 2 and the seconds 5, which gives 1:02:05;
      // hours are never padded.
      int hours = time / 3600;
      int minutes = (time % 3600) / 60;
      int seconds = (time % 60);

      StringBuilder sb = new StringBuilder();
      sb.Append(hours);
      sb.Append(':');
      if (minutes < 10)
        sb.Append('0');
      sb.Append(minutes);
      sb.Append(':');
      if (seconds < 10)
        sb.Append('0');
      sb.Append(seconds);

      return sb.ToString();
    }

    /// <summary>
    /// Milliseconds to [H:]MM:SS
    /// </summary>
    public static string MillisecondsToString(int time)
    {
      // Under ten seconds the result shows tenths: 7450 ms gives 0:07.4.
      if (time < 10000)
        return String.Format("0:0{0}.{1}", time/1000, (time % 1000) / 100);

      // Longer times drop the fraction and omit hours when they are zero: 75000 ms gives 1:15, and
      // 3725000 ms gives 1:02:05.
      time /= 1000;
      int hours = time / 3600;
      int minutes = (time % 3600) / 60;
      int seconds = (time % 60);

      StringBuilder sb = new StringBuilder();
      if (hours > 0)
      {
        sb.Append(hours);
        sb.Append(':');
        if (minutes < 10)
          sb.Append('0');
      }

      sb.Append(minutes);
      sb.Append(':');
      if (seconds < 10)
        sb.Append('0');
      sb.Append(seconds);

      return sb.ToString();
    }

    public static int StringToSeconds(string str)
    {
      int ret = 0;

      // Each colon-separated part scales the total by 60, so "1:02:05" gives (1*60+2)*60+5 = 3725
      // and a bare number counts as seconds; a part that is not a number throws FormatException.
      string[] parsed = str.Split(':');

      for (int i = 0; i < parsed.Length; i++)
      {
        ret *= 60;
        ret += Convert.ToInt32(parsed[i]);
      }

      return ret;
    }

    public static string DottedString(string str, Graphics g, Font font, int maxWidth)
    {
      if (str == null)
        return str;
        
      int full_width = (int)g.MeasureString(str, font).Width;
      if (full_width <= maxWidth)
        return str;

      // The average width is rounded up, so 205 pixels over 20 characters gives 11, and a maxWidth
      // of 100 then keeps 100/11-2 = 7 characters before the dots; a style of exactly Italic cuts
      // two more.
      int avgCharWidth = (full_width + str.Length - 1) / str.Length;
      int cut = maxWidth / avgCharWidth - 2;
      if (font.Style == FontStyle.Italic)
        cut -= 2;

      if (cut > 0)
        return str.Substring(0, cut) + "...";

      return "...";
    }
    
    public static int StrToIntDef(string str, int def)
    {
      // Null, empty or unparsable text yields def instead of an exception.
      if (str == null || str == "")
        return def;
      try
      {
        return Convert.ToInt32(str);
      }
      catch
      {
        return def;
      }
    }
	}
}
