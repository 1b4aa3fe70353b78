/*
 * Gathers small helpers for the rest of the library: running delegates with failures caught or
 * unwrapped, host lookup, clamped and rounded arithmetic, DateTime truncation and rounding, a
 * reflective field copy, deep array comparison, and assembly names and paths. The only shared
 * state is the temp path, computed on first read and kept in a static field.
 */
using System;
using System.Net;
using System.Reflection;
using System.Text;
using renriTra.Interop;


namespace renriTra
{
    public delegate TR Delegate0<TR>();
    public delegate TR Delegate1<TR, T1>(T1 param1);
    public delegate TR Delegate2<TR, T1, T2>(T1 param1, T2 param2);
    public delegate TR Delegate3<TR, T1, T2, T3>(T1 param1, T2 param2, T3 param3);
    public delegate void VoidDelegate0();
    public delegate void VoidDelegate1<T1>(T1 param1);
    public delegate void VoidDelegate2<T1, T2>(T1 param1, T2 param2);
    public delegate void VoidDelegate3<T1, T2, T3>(T1 param1, T2 param2, T3 param3);
    
	public static class Tools
	{
        private static String s_sTempPath = null;


        public static void ThrowIfNull(object param, string paramName)
        {
            if (param == null)
                throw new ArgumentNullException(paramName);
        }

        /// <summary>
        /// Catches every exception from the action and reports it only as false; the exception
        /// itself is lost.
        /// </summary>
        public static bool Try(VoidDelegate0 action)
        {
            try
            {
                action();
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static void TryReflection(VoidDelegate0 action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException ex)
            {
                // Rethrows the exception raised inside the reflected call instead of the
                // TargetInvocationException wrapper. First it sets the non-public
                // _remoteStackTraceString field to the inner exception's stack trace, so the throw
                // keeps the original frames. Without an inner exception or that field, the wrapper
                // itself is thrown.
                Exception remote = ex.InnerException;
                if (remote != null)
                {
                    FieldInfo f = typeof(Exception).GetField("_remoteStackTraceString",
                            BindingFlags.Instance | BindingFlags.NonPublic);
                    if (f != null)
                    {
                        f.SetValue(remote, remote.StackTrace + Environment.NewLine);
                        throw remote;
                    }
                }
                throw ex;
            }
        }

        public static T TryReflection<T>(Delegate0<T> function)
        {
            try
            {
                return function();
            }
            catch (TargetInvocationException ex)
            {
                Exception remote = ex.InnerException;
                if (remote != null)
                {
                    FieldInfo f = typeof(Exception).GetField("_remoteStackTraceString",
                            BindingFlags.Instance | BindingFlags.NonPublic);
                    if (f != null)
                    {
                        f.SetValue(remote, remote.StackTrace + Environment.NewLine);
                        throw remote;
                    }
                }
                throw ex;
            }
        }

        public static int GetHashCode(object obj)
        {
            if (obj == null)
                return 0;
            else
                return obj.GetHashCode();
        }

        /// <summary>Sets the value of the variable to value if values are not equal.</summary>
        /// <param name="var">Variable to set.</param>
        /// <param name="value">Value to store into the variable.</param>
        /// <returns>True if value was set - was not equal, False if value was not set.</returns>
        public static bool Set<T>(ref T @var, T value)
            where T : struct
        {
            // Compares by Equals, so the variable is written and true returned only when the value
            // differs.
            if (!@var.Equals(value))
            {
                @var = value;
                return true;
            }
            return false;
        }

		/// <summary>Resolves TCP/IP host name to IP address. Result is not guaranteed to be reachable.</summary>
		/// <param name="sHostName">Host name to resolve.</param>
		/// <returns>IP address corresponding to given name. If given name is already IP address,
		/// method returns immediately with IP address converted.
		/// Null is returned if host cannot be resolved.</returns>
		public static IPAddress ResolveHostName(string sHostName)
		{
            IPAddress oAddress;
            // An IP literal is parsed without any DNS query. Otherwise the first address DNS
            // returns is taken, whatever its address family, and any failure, including an empty
            // address list, ends in the catch and gives null.
            if (IPAddress.TryParse(sHostName, out oAddress))
                return oAddress;
            else
            {
                try
                {
                    IPHostEntry oHostEntry = Dns.GetHostEntry(sHostName);
                    return oHostEntry.AddressList[0];	//some endpoints are not guaranteed to be reachable from the local machine
                                                        //this is caller responsibility - he shall check reachability of given addresses
                }
                catch (Exception)
                {}
            }

            return null;
		}

		public static void Swap<T>(ref T value1, ref T value2)
		{
			T tTemp = value1;
			value1 = value2;
			value2 = tTemp;
		}

		public static string StartupPath
		{
			get
			{
				StringBuilder sbNameCapacity = new StringBuilder(512);
				// A null module handle makes GetModuleFileName return the path of the current
				// process's executable, read into a 512-character buffer.
				PInvoke.GetModuleFileName(IntPtr.Zero, sbNameCapacity, sbNameCapacity.Capacity);
				string sFullPath = sbNameCapacity.ToString();
				
				string sPath = System.IO.Path.GetDirectoryName(sFullPath);
				if (sPath == null)
					sPath = System.IO.Path.GetPathRoot(sFullPath);

				return sPath;
			}
		}

		/// <summary>rounds integer value to nearest multiple of divider</summary>
		/// <param name="nNumber">integer to round</param>
		/// <param name="nDivider">number to divide by</param>
		public static int RoundTo(int nNumber, int nDivider)
		{
			// The remainder decides the direction: below half the divider rounds down, otherwise
			// up to the next multiple. For RoundTo(17, 5), 17 % 5 = 2 and 2 * 2 < 5, giving 15; for
			// RoundTo(18, 5) the remainder is 3, giving 18 + 2 = 20. A divider of 0 throws
			// DivideByZeroException.
			int nDiv = nNumber % nDivider;

			if (nDiv * 2 < nDivider)
				nNumber -= nDiv;
			else
				nNumber += nDivider - nDiv;

			return nNumber;
		}

		/// <summary>finds greatest common denominator</summary>
		public static int GreatestCommonDenominator(int x, int y)
		{
			int reste;

			// Euclid's algorithm. For (12, 18): 12 % 18 = 12, so x = 18, y = 12; 18 % 12 = 6, so x
			// = 12, y = 6; 12 % 6 = 0, result 6. A zero y throws DivideByZeroException.
			while ((reste = x % y) != 0)
			{
				x = y;
				y = reste;
			}

			return y;
		}

		/// <summary>safely subtract but does not leave low limit</summary>
		public static byte SafeSubtract(byte uValue, byte uSubtract)
		{
			// Byte operands are widened to int, so 3 - 5 gives -2 and Max lifts it to 0 before the
			// cast back.
			return (byte)System.Math.Max(uValue - uSubtract, 0);
		}

		/// <summary>safely add but does not leave high limit</summary>
		public static byte SafeAdd(byte uValue, byte uAdd)
		{
			// The sum is computed as int, so 200 + 100 = 300 is clamped to 255.
			if (uValue + uAdd > 255)
				return 255;
			else
				return (byte)(uValue + uAdd);
		}

		public static TimeSpan TimeToTimeSpan(DateTime dtTime)
		{
			return dtTime.TimeOfDay;
		}

		public static DateTime CombineDateAndTime(DateTime dtDate, DateTime dtTime)
		{
			// Takes the date from one value and hours, minutes and seconds from the other.
			// Milliseconds are dropped and the result's Kind is Unspecified.
			return new DateTime(dtDate.Year, dtDate.Month, dtDate.Day,
					dtTime.Hour, dtTime.Minute, dtTime.Second);
		}

		public static DateTime RoundTimeToMinute(DateTime dtTime)
		{
			return new DateTime(dtTime.Year, dtTime.Month, dtTime.Day,
					dtTime.Hour, dtTime.Minute, 0);
		}

		public static DateTime RoundTimeToNextMinute(DateTime dtTime)
		{
			// Adding 59 seconds and truncating moves any time past a full minute to the next one:
			// 10:00:00 stays 10:00 and 10:00:01 becomes 10:01. Milliseconds are ignored, so
			// 10:00:00.5 stays 10:00.
			dtTime = dtTime.AddSeconds(59);
			return RoundTimeToMinute(dtTime);
		}

		public static DateTime RoundTimeToClosestMinute(DateTime dtTime)
		{
			// From 30 seconds on it rounds up: 10:00:30 plus 59 seconds is 10:01:29, truncated to
			// 10:01.
			if (dtTime.Second >= 30)
				return RoundTimeToNextMinute(dtTime);
			else
				return RoundTimeToMinute(dtTime);
		}

		public static DateTime RoundTimeToSecond(DateTime dtTime)
		{
			return new DateTime(dtTime.Year, dtTime.Month, dtTime.Day,
					dtTime.Hour, dtTime.Minute, dtTime.Second, 0);
		}

		public static DateTime RoundTimeToClosestSecond(DateTime dtTime)
		{
			if (dtTime.Millisecond >= 500)
				return RoundTimeToNextSecond(dtTime);
			else
				return new DateTime(dtTime.Year, dtTime.Month, dtTime.Day,
						dtTime.Hour, dtTime.Minute, dtTime.Second, 0);
		}

		public static DateTime RoundTimeToNextSecond(DateTime dtTime)
		{
			// Adding 999 ms and then truncating rounds up any time with a nonzero millisecond
			// part: 10:00:00.600 becomes 10:00:01.599, then 10:00:01.
			dtTime = dtTime.AddMilliseconds(999);
			return RoundTimeToSecond(dtTime);
		}

		public static void MemberwiseCopy(object oSource, object oTarget)
		{
			Type tTarget = oTarget.GetType();
			// Copies every instance field except constants, public or not, from source to target.
			// Values are assigned as they are, so reference fields end up shared. The target must
			// be a class of the source's type or a subclass of it.
			if (!tTarget.IsClass)
				throw new ArgumentException("Target is not a class type!");
			if (!tTarget.Equals(oSource.GetType()) && !tTarget.IsSubclassOf(oSource.GetType()))
				throw new ArgumentException("Types are not related!");

			// The fields are those of the source's type and of each of its base types, so private
			// fields declared in a base class are copied too.
			for (Type tType = oSource.GetType(); tType != null; tType = tType.BaseType)
			{
				FieldInfo[] aMembers = tType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				foreach (FieldInfo fMember in aMembers)
				{
					if (!fMember.IsStatic && !fMember.IsLiteral)
					{
						object oValue = fMember.GetValue(oSource);
						fMember.SetValue(oTarget, oValue);
					}
				}
			}
		}

        public static String TempPath
        {
            get
            {
                if (s_sTempPath == null)
                    s_sTempPath = System.IO.Path.GetTempPath() + "\\" + EntryAssemblyName;

                return s_sTempPath;
            }
        }

        public static string ExecutingAssemblyName
        {
            get { return Assembly.GetExecutingAssembly().GetName().Name; }
        }

        public static Version ExecutingAssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        public static string EntryAssemblyName
        {
            get { return Assembly.GetEntryAssembly().GetName().Name; }
        }

        public static Version EntryAssemblyVersion
        {
            get { return Assembly.GetEntryAssembly().GetName().Version; }
        }

        public static int ArrayCompareDeep<T>(T[] aArray1, T[] aArray2) where T : IComparable
        {
            return ArrayCompareDeep(aArray1, aArray2, false);
        }

        public static int ArrayCompareDeep<T>(T[] aArray1, T[] aArray2, bool bAllowNull) where T : IComparable
        {
            if (bAllowNull)
            {
                // With nulls allowed, two null arrays are equal, and one null array gives -1
                // whichever side it is on.
                if (aArray1 == null && aArray2 == null)
                    return 0;
                else if (aArray1 == null || aArray2 == null)
                    return -1;
            }
            else
            {
                if (aArray1 == null)
                    throw new ArgumentNullException("aArray1");
                else if (aArray2 == null)
                    throw new ArgumentNullException("aArray2");
            }

            // Different lengths compare by length difference before any element is looked at: {1,
            // 2, 3} against {1, 5} gives 1. Otherwise the first unequal element decides, so {1, 2}
            // against {1, 5} gives 2.CompareTo(5), a negative number. Positions where both
            // elements are null are skipped, and a null element on the left alone gives -1.
            if (aArray1.Length != aArray2.Length)
                return aArray1.Length - aArray2.Length;

            for (int a = 0; a < aArray1.Length; a++)
            {
                if ((aArray1[a] != null && aArray2[a] != null) ||
                    (aArray1[a] != null || aArray2[a] != null))
                {
                    int k = aArray1[a] == null ? -1 : aArray1[a].CompareTo(aArray2[a]);
                    if (k != 0)
                        return k;
                }
            }

            return 0;
        }

        public static int Average(params int[] aValues)
        {
            if (aValues.Length > 0)
            {
                int iSum = 0;
                foreach (int iValue in aValues)
                    iSum += iValue;

                // Integer division truncates toward zero, so Average(1, 2) is 1. An empty argument
                // list gives 0.
                return iSum / aValues.Length;
            }
            else
                return 0;
        }

        public static float Average(params float[] aValues)
        {
            if (aValues.Length > 0)
            {
                float fSum = 0.0f;
                foreach (float fValue in aValues)
                    fSum += fValue;

                return fSum / aValues.Length;
            }
            else
                return 0;
        }
    }   //class: Tools
}   //namespace: renriTra
