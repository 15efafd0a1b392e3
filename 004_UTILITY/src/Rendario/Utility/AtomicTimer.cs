/*
 * Measures elapsed time in milliseconds with the high-resolution performance counter from coredll.
 * The static constructor reads the counter frequency once for all instances. Start stores the
 * current counter in the instance, and Stop divides the difference by that frequency. Every native
 * call that reports zero raises ApplicationException.
 */
using System;
using System.Runtime.InteropServices;

namespace Rendario.Utility
{
  /// <summary>
  /// Точный таймер
  /// </summary>
  public class AtomicTimer
  {
    [DllImport("coredll.dll")]
    static extern private int QueryPerformanceCounter(ref long perfCounter);

    [DllImport("coredll.dll")]
    static extern private int QueryPerformanceFrequency(ref long frequency);

    static private long m_frequency = 0;
    private long m_start = 0;

    static AtomicTimer()
    {
      if (QueryPerformanceFrequency(ref m_frequency) == 0)
        throw new ApplicationException();
    }

    public void Start()
    {
      if (QueryPerformanceCounter(ref m_start) == 0)
        throw new ApplicationException();
    }

    // возвращает время в миллисекундах
    public long Stop()
    {
      long cur = 0;
      if (QueryPerformanceCounter(ref cur) == 0)
        throw new ApplicationException();

      // Multiplying before dividing keeps precision in integer math: with frequency 1000000 and
      // 2500000 ticks elapsed, 1000*2500000/1000000 gives 2500 ms.
      return 1000 * (cur - m_start) / m_frequency;
    }

    // возвращает время в миллисекундах
    public long GetTick()
    {
      long cur = 0;
      if (QueryPerformanceCounter(ref cur) == 0)
        throw new ApplicationException();

      // The result is measured from the counter's own origin, not from Start, so only differences
      // between two calls are meaningful.
      return 1000 * cur / m_frequency;
    }
  }
}
