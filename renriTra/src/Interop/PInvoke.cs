/*
 * The kernel32 functions the library and its programs call: the executable's path (Tools), the
 * performance counter and its frequency (Time/CpuTime), a memory move (XmlArchive) and the
 * console of a windowed program (the viewer's App). On Linux the name "kernel32" is served by
 * the stand-in in stubs/kernel32, which the build places beside the assembly as libkernel32.so.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace renriTra.Interop
{
    public static class PInvoke
    {
        private const string Kernel32 = "kernel32";

        /// <summary>
        /// A zero module handle gives the running executable. Writes at most nSize UTF-16
        /// characters, NUL included, and returns the length without the NUL.
        /// </summary>
        [DllImport(Kernel32, CharSet = CharSet.Unicode, EntryPoint = "GetModuleFileNameW")]
        public static extern uint GetModuleFileName(IntPtr hModule, StringBuilder sbFileName, int nSize);

        [DllImport(Kernel32)]
        public static extern bool QueryPerformanceCounter(out long lPerformanceCount);

        [DllImport(Kernel32)]
        public static extern bool QueryPerformanceFrequency(out long lFrequency);

        [DllImport(Kernel32)]
        public static extern void RtlMoveMemory(IntPtr pDestination, IntPtr pSource, IntPtr nLength);

        [DllImport(Kernel32)]
        public static extern bool AllocConsole();

        [DllImport(Kernel32)]
        public static extern bool FreeConsole();
    }
}
