/*
 * Wraps the native PlaySound function from coredll so that callers can play a sound file by name;
 * Play passes no module handle and combines the asynchronous and file-name flags.
 */
using System;
using System.Runtime.InteropServices;

namespace Rendario.Utility
{
  /// <summary>
  /// Class for non-portable calls.
  /// </summary>
  public class APICalls
  {
    [Flags]
    public enum PlaySoundFlags: int
    {
      SND_SYNC = 0,
      SND_ASYNC = 1,
      SND_NODEFAULT = 2,
      SND_MEMORY = 4,
      SND_LOOP = 8,
      SND_NOSTOP = 16,
      SND_NOWAIT = 8192,
      SND_ALIAS = 65536,
      SND_ALIAS_ID = 1114112,
      SND_FILENAME = 131072,
      SND_RESOURCE = 262148,
    }

    [DllImport("coredll")]
    public extern static bool PlaySound(string szSound, IntPtr hMod, PlaySoundFlags flags);

    public static void Play(string strFileName)
    {
      // The asynchronous flag lets Play return without waiting for the sound to finish.
      PlaySound(strFileName, IntPtr.Zero, PlaySoundFlags.SND_ASYNC | PlaySoundFlags.SND_FILENAME);
    }
  }
}
