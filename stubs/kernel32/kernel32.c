/*
 * Stand-in for the Windows kernel32 library on Linux: the few functions that renriTra's
 * Interop/PInvoke declares, doing the same work with Linux calls. The build compiles it with gcc
 * into libkernel32.so beside renriTra.dll, where .NET finds it for DllImport("kernel32").
 *   QueryPerformanceFrequency/Counter - the monotonic clock, in nanoseconds
 *   RtlMoveMemory                     - memmove
 *   GetModuleFileNameW                - path of the running executable (/proc/self/exe), UTF-16
 *   AllocConsole/FreeConsole          - a Linux process always has its terminal: success, no-op
 */
#include <stdint.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define EXPORT __attribute__((visibility("default")))

EXPORT int QueryPerformanceFrequency(int64_t *pFrequency)
{
    *pFrequency = 1000000000LL;
    return 1;
}

EXPORT int QueryPerformanceCounter(int64_t *pCount)
{
    struct timespec ts;
    if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
        return 0;
    *pCount = (int64_t)ts.tv_sec * 1000000000LL + ts.tv_nsec;
    return 1;
}

EXPORT void RtlMoveMemory(void *pDestination, const void *pSource, size_t nLength)
{
    memmove(pDestination, pSource, nLength);
}

/* Only a null module (the executable itself) is served. The UTF-8 path is decoded to UTF-16;
 * like Windows, a path that does not fit is cut to nSize - 1 characters and nSize is returned. */
EXPORT uint32_t GetModuleFileNameW(void *hModule, uint16_t *pFileName, uint32_t nSize)
{
    char sPath[4096];
    ssize_t nBytes;
    uint32_t nOut = 0;
    ssize_t i = 0;

    if (hModule != NULL || nSize == 0)
        return 0;
    nBytes = readlink("/proc/self/exe", sPath, sizeof(sPath));
    if (nBytes <= 0)
        return 0;

    while (i < nBytes && nOut < nSize - 1)
    {
        unsigned char c = (unsigned char)sPath[i];
        uint32_t cp;
        int nMore = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        cp = nMore == 3 ? c & 0x07 : nMore == 2 ? c & 0x0F : nMore == 1 ? c & 0x1F : c;
        for (i++; nMore > 0 && i < nBytes; nMore--, i++)
            cp = (cp << 6) | ((unsigned char)sPath[i] & 0x3F);
        if (cp >= 0x10000)
        {
            if (nOut + 2 > nSize - 1)
                break;
            cp -= 0x10000;
            pFileName[nOut++] = (uint16_t)(0xD800 | (cp >> 10));
            pFileName[nOut++] = (uint16_t)(0xDC00 | (cp & 0x3FF));
        }
        else
            pFileName[nOut++] = (uint16_t)cp;
    }
    pFileName[nOut] = 0;
    return i < nBytes ? nSize : nOut;
}

EXPORT int AllocConsole(void)
{
    return 1;
}

EXPORT int FreeConsole(void)
{
    return 1;
}
