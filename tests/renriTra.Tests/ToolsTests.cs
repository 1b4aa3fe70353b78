/*
 * Tests the static helpers in Tools and the CpuTime clock: the startup path, the high-resolution
 * clock against system time, integer and float arithmetic, DateTime rounding, deep array
 * comparison, copying fields between related types, exception-catching wrappers, and host name
 * resolution. The clock test reaches the private anchor fields of CpuTime by reflection.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using renriTra.Time;
using Xunit;

namespace renriTra.Tests
{
    public class ToolsTests
    {
        /// <summary>Runs GetModuleFileName, so on Linux it checks the kernel32 stand-in too.</summary>
        [Fact]
        public void StartupPathIsTheFolderOfTheRunningExecutable()
        {
            Assert.Equal(Path.GetDirectoryName(Environment.ProcessPath), Tools.StartupPath);
        }

        /// <summary>Runs QueryPerformanceCounter and -Frequency through the stand-in on Linux.</summary>
        [Fact]
        public void CpuTimeFollowsTheSystemClockAfterSyncTimers()
        {
            // After SyncTimers, GetCpuTime must be within 50 ms of GetSystemTime; MsDivider and
            // SecDivider are the clock's units per millisecond and per second.
            CpuTime.SyncTimers();
            long lStart = CpuTime.GetCpuTime();
            Assert.InRange(lStart - CpuTime.GetSystemTime(), -50 * CpuTime.MsDivider, 50 * CpuTime.MsDivider);

            System.Threading.Thread.Sleep(100);
            long lElapsed = CpuTime.GetCpuTime() - lStart;
            // The upper bound of 2 s allows Sleep to overshoot, and the lower bound of 90 ms
            // allows some early wake-up.
            Assert.InRange(lElapsed, 90 * CpuTime.MsDivider, 2 * CpuTime.SecDivider);

            // An anchor taken 1000 s ago, 1e12 counts at the stand-in's 1 GHz, still gives the
            // system time.
            BindingFlags eStatic = BindingFlags.NonPublic | BindingFlags.Static;
            // Both anchors move back by the same 1000 s, one in counter ticks and one in time
            // units, so the clock must still match system time after converting a large tick
            // difference.
            FieldInfo oTick = typeof(CpuTime).GetField("s_lTimerTick", eStatic);
            FieldInfo oBase = typeof(CpuTime).GetField("s_lTimerBase", eStatic);
            long lFrequency = (long)typeof(CpuTime).GetField("s_lFrequency", eStatic).GetValue(null);
            oTick.SetValue(null, (long)oTick.GetValue(null) - 1000 * lFrequency);
            oBase.SetValue(null, (long)oBase.GetValue(null) - 1000 * CpuTime.SecDivider);
            Assert.InRange(CpuTime.GetCpuTime() - CpuTime.GetSystemTime(), -50 * CpuTime.MsDivider, 50 * CpuTime.MsDivider);
        }

        [Fact]
        public void ArithmeticHelpersRoundClampAndAverage()
        {
            // RoundTo goes to the nearest multiple: 16 and 17 become 15, and 18 becomes 20.
            // SafeSubtract clamps at 0 and SafeAdd at 255. The integer Average truncates 1.5 to 1
            // and gives 0 for an empty array.
            Assert.Equal(15, Tools.RoundTo(16, 5));
            Assert.Equal(15, Tools.RoundTo(17, 5));
            Assert.Equal(20, Tools.RoundTo(18, 5));
            Assert.Equal(6, Tools.GreatestCommonDenominator(12, 18));
            Assert.Equal(0, Tools.SafeSubtract(3, 5));
            Assert.Equal(255, Tools.SafeAdd(200, 100));
            Assert.Equal(1, Tools.Average(1, 2));
            Assert.Equal(0, Tools.Average(new int[0]));
            Assert.Equal(1.5f, Tools.Average(1f, 2f));

            int nValue = 4;
            // Set assigns the value and returns whether it differed from the old one.
            Assert.False(Tools.Set(ref nValue, 4));
            Assert.True(Tools.Set(ref nValue, 5));
            Assert.Equal(5, nValue);
        }

        [Fact]
        public void TimeHelpersRoundToMinutesAndSeconds()
        {
            // From 10:00:30.600, the minute helpers give 10:00 when truncating and 10:01 for the
            // next and closest minute, because 30.6 s rounds up. The second helpers give 31 when
            // rounding and 30 when truncating. CombineDateAndTime takes the date of its first
            // argument and the time of its second, without the 600 ms.
            DateTime dt = new DateTime(2024, 1, 2, 10, 0, 30, 600);
            Assert.Equal(new DateTime(2024, 1, 2, 10, 0, 0), Tools.RoundTimeToMinute(dt));
            Assert.Equal(new DateTime(2024, 1, 2, 10, 1, 0), Tools.RoundTimeToNextMinute(dt));
            Assert.Equal(new DateTime(2024, 1, 2, 10, 1, 0), Tools.RoundTimeToClosestMinute(dt));
            Assert.Equal(new DateTime(2024, 1, 2, 10, 0, 31), Tools.RoundTimeToClosestSecond(dt));
            Assert.Equal(new DateTime(2024, 1, 2, 10, 0, 30), Tools.RoundTimeToSecond(dt));
            Assert.Equal(new DateTime(2020, 5, 6, 10, 0, 30),
                Tools.CombineDateAndTime(new DateTime(2020, 5, 6, 23, 59, 59), dt));
        }

        [Fact]
        public void ArrayCompareDeepOrdersByLengthThenElements()
        {
            // Length is compared first, so the 3-element array is greater even though 2 < 5. Equal
            // lengths compare element by element, with null before "a". A null array gives -1 when
            // the third argument is true and throws otherwise.
            Assert.Equal(0, Tools.ArrayCompareDeep(new[] { 1, 2 }, new[] { 1, 2 }));
            Assert.Equal(1, Tools.ArrayCompareDeep(new[] { 1, 2, 3 }, new[] { 1, 5 }));
            Assert.True(Tools.ArrayCompareDeep(new[] { 1, 2 }, new[] { 1, 5 }) < 0);
            Assert.True(Tools.ArrayCompareDeep(new[] { null, "b" }, new[] { "a", "b" }) < 0);
            Assert.Equal(-1, Tools.ArrayCompareDeep(null, new[] { 1 }, true));
            Assert.Throws<ArgumentNullException>(() => Tools.ArrayCompareDeep(null, new[] { 1 }));
        }

        /// <summary>
        /// B is backed by the private field m_sB, so copying B must reach a private field of the
        /// base class.
        /// </summary>
        private class Base { public int A; private string m_sB; public string B { get { return m_sB; } set { m_sB = value; } } }
        private class Derived : Base { public int C = 7; }

        [Fact]
        public void MemberwiseCopyCopiesAllFieldsIntoARelatedType()
        {
            Base oSource = new Base { A = 3, B = "b" };
            Derived oTarget = new Derived();
            // Copying into the derived type sets A and the private m_sB, so B reads "b", and
            // leaves the derived-only C at 7. An unrelated target such as a string throws
            // ArgumentException.
            Tools.MemberwiseCopy(oSource, oTarget);
            Assert.Equal(3, oTarget.A);
            Assert.Equal("b", oTarget.B);
            Assert.Equal(7, oTarget.C);
            Assert.Throws<ArgumentException>(() => Tools.MemberwiseCopy(oSource, "x"));
        }

        [Fact]
        public void TryAndTryReflectionHandleFailures()
        {
            // Try returns true when the delegate completes and false when it throws.
            Assert.True(Tools.Try(delegate { }));
            Assert.False(Tools.Try(delegate { throw new InvalidOperationException(); }));

            // MethodInfo.Invoke wraps the thrown exception in a TargetInvocationException, and
            // TryReflection must rethrow the inner one for both the anonymous-method and the
            // lambda form.
            MethodInfo oThrower = typeof(ToolsTests).GetMethod(nameof(Thrower), BindingFlags.NonPublic | BindingFlags.Static);
            // The exception from inside the reflected call comes out unwrapped.
            Assert.Throws<TimeoutException>(() => Tools.TryReflection(delegate { oThrower.Invoke(null, null); }));
            Assert.Throws<TimeoutException>(() => Tools.TryReflection(() => oThrower.Invoke(null, null)));

            // A literal address resolves to itself as an IPAddress.
            Assert.Equal(IPAddress.Loopback, Tools.ResolveHostName("127.0.0.1"));
        }

        private static void Thrower() { throw new TimeoutException(); }
    }
}
