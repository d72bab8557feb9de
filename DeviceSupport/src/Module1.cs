using System;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// The module's global functions, which the classes of every namespace here call by this name.
/// </summary>
internal static class Module1
{
    /// <summary>
    /// Blocks the calling thread; 0xFFFFFFFF (INFINITE) becomes -1, which waits forever.
    /// </summary>
    internal static void Sleep(uint dwMilliseconds)
    {
        Thread.Sleep((int)dwMilliseconds);
    }

    /// <summary>
    /// Frees a native string held by a marshaling holder. It comes from the global heap, as
    /// MarshaledStringHolder's do; a null pointer is left alone.
    /// </summary>
    internal static unsafe void FreeNativeString(sbyte* _Ptr)
    {
        Marshal.FreeHGlobal((IntPtr)_Ptr);
    }

    /// <summary>
    /// The string less-than that string-keyed maps order their keys by, comparing ordinally.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool StringLess(string _Left, string _Right)
    {
        return string.CompareOrdinal(_Left, _Right) < 0;
    }
}
