/*
 * Stand-in for coredll, the Pocket PC system library, which Mono does not have.
 * AtomicTimer and APICalls call it through DllImport; the build compiles this file
 * into libcoredll.so beside the assembly, where Mono finds it for "coredll" and "coredll.dll".
 * The performance counter is the monotonic clock in microseconds; sound is a device,
 * so PlaySound only answers.
 */
#include <stdint.h>
#include <time.h>

int QueryPerformanceFrequency(int64_t *frequency)
{
  *frequency = 1000000LL;
  return 1;
}

int QueryPerformanceCounter(int64_t *counter)
{
  struct timespec ts;
  if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
    return 0;
  *counter = (int64_t)ts.tv_sec * 1000000LL + ts.tv_nsec / 1000;
  return 1;
}

int PlaySound(const void *sound, void *module, int flags)
{
  (void)sound; (void)module; (void)flags;
  return 1;
}
