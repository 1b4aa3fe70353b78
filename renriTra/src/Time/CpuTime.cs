/*
 * Provides a high-resolution clock in file-time units (100 ns, UTC). It pins a performance-counter
 * reading to the moment the system clock ticked over and then extrapolates from the counter.
 * SyncTimers must be called to set that anchor; until then GetCpuTime returns plain system time.
 * The anchor fields are shared statics guarded by one lock.
 */
using System;
using System.Threading;

using renriTra.Interop;

namespace renriTra.Time
{
    public class CpuTime
    {
        public const long MsDivider = 10000L;
        public const long SecDivider = 10000000L;

        // Timer
        private static long s_lFrequency;
        private static object s_oSync;
        private static long s_lTimerTick;
        private static long s_lTimerBase;

        static CpuTime()
        {
            s_oSync = new object();
            PInvoke.QueryPerformanceFrequency(out s_lFrequency);
        }

        /// <summary>
        /// Spins until the system clock value changes and remembers the counter readings just
        /// before and after the change. delta is the counter span of the last poll that still saw
        /// the old value, and cnt1 moves forward each poll. So cnt2 - cnt1 + delta bounds the
        /// window in which the tick happened. A sync is accepted only if the clock jumped by less
        /// than 20 ms and the window is under 1 ms; otherwise it retries.
        /// </summary>
        private static void _Sync()
        {
            // Try as often as no successfull sync 
            // OR
            // filetime didn't change while starting the sync
            // OR
            // filetime was changed more then 20ms
            long delta = 0, cnt1, cnt2, resfft, resfft2, dd;
            long spool = s_lFrequency / 1000;   /* 1ms */
            while (true)
            {
                delta = 0;
                PInvoke.QueryPerformanceCounter(out cnt1);
                resfft = GetSystemTime();
                while (true)
                {
                    resfft2 = GetSystemTime();
                    PInvoke.QueryPerformanceCounter(out cnt2);
                    if (resfft == resfft2)
                    {
                        delta = cnt2 - cnt1;
                        cnt1 = cnt2;
                        // setup new backup value;
                    }
                    else break;
                }
                dd = resfft2 - resfft;  /* 100 nsec */
                if (dd < 200000)
                {
                    long delta2 = cnt2 - cnt1 + delta; // (64) based cpu time result
                    if (delta2 < spool)
                        break;  /* measurement window less than 1 ms */
                }
            }
            // Places the anchor in the middle of the window. With cnt2 - cnt1 = 300 and delta =
            // 200, delta3 is 250, so the tick is set 250 counts before cnt2.
            long delta3 = ((cnt2 - cnt1) + delta) / 2;
            s_lTimerTick = cnt2 - delta3;       /* timer tick of corresponding 100 nsec clock */
            s_lTimerBase = resfft2;             /* the corresponding filetime value  */
        }

        public static void SyncTimers()
        {
            lock (s_oSync)
            {
                _Sync();
            }
        }

        /// <summary>
        /// Low resolution clock.
        /// </summary>
        /// <returns></returns>
        public static long GetSystemTime()
        {
            return DateTime.Now.ToFileTimeUtc();
        }

        /// <summary>
        /// High resolution clock.
        /// </summary>
        /// <returns>Current time as file time in 100 ns units</returns>
        public static long GetCpuTime()
        {
            // s_lTimerBase is zero only until the first sync has completed.
            if (s_lTimerBase == 0)
                return GetSystemTime();
            long curr;
            long result;
            lock (s_oSync)
            {
                PInvoke.QueryPerformanceCounter(out curr);
                // Scales the counts since the anchor to 100 ns units. At a frequency of
                // 10,000,000, a difference of 5,000,000 counts adds 5,000,000 units, which is half
                // a second. The product with SecDivider is taken in 128 bits, since in a long it
                // overflows past about 9.2e11 counts, a few minutes at a GHz frequency.
                result = (s_lTimerBase + (long)(((Int128)(curr - s_lTimerTick) * SecDivider) / s_lFrequency));
            }
            return result;
        }
    }
}
