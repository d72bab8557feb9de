/*
 * Declares the entry points of a native display client library as static P/Invoke methods with
 * cdecl calling and Unicode string marshalling. The runtime locates and loads the library by name
 * on the first call, so a missing DLL surfaces then as a DllNotFoundException rather than at
 * startup. Init takes only a bool and OnPaint takes nothing; every other entry point takes an
 * IntPtr named pgfxClient as its first argument. Every entry point returns an IntPtr, which these
 * declarations hand back unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace NhSMConfig
{
    public class SonicMapperDisplay
    {
        /// <summary>
        /// Bare file name, so Windows resolves it through its standard DLL search order, which
        /// includes the application directory.
        /// </summary>
        private const string SMDisplayDLLName = "SS2SMDisplayClient.dll";

        /// <summary>
        /// The bool parameter uses default P/Invoke marshalling, which passes a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport(SMDisplayDLLName, EntryPoint = "Init", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Init(bool bFitToClient);

        [DllImport(SMDisplayDLLName, EntryPoint = "Uninit", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Uninit(IntPtr pgfxClient);

        [DllImport(SMDisplayDLLName, EntryPoint = "Start", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Start(IntPtr pgfxClient);

        [DllImport(SMDisplayDLLName, EntryPoint = "Stop", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Stop(IntPtr pgfxClient);

        [DllImport(SMDisplayDLLName, EntryPoint = "OnPaint", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr OnPaint();

        [DllImport(SMDisplayDLLName, EntryPoint = "SetTarget", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetTarget(IntPtr pgfxClient, IntPtr hWnd, IntPtr ParenthWnd, int Width, int Height);

        [DllImport(SMDisplayDLLName, EntryPoint = "SetBackground", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetBackground(IntPtr pgfxClient, IntPtr pImageData, int Width, int Height);

        /// <summary>
        /// pImageData is a buffer supplied by the caller, while width and height are passed by
        /// reference so the native side can read and update them.
        /// </summary>
        [DllImport(SMDisplayDLLName, EntryPoint = "GetCurrentImage", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetCurrentImage(IntPtr pgfxClient, ref int puWidth, ref int puHeight, IntPtr pImageData);

        /// <summary>
        /// puBytes is passed by reference, so the native side can write a value back through it; no
        /// buffer is passed here.
        /// </summary>
        [DllImport(SMDisplayDLLName, EntryPoint = "GetCurrentImageBytes", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetCurrentImageBytes(IntPtr pgfxClient, ref int puBytes);

        /// <summary>
        /// The ratio and opacity setters pass 32-bit floats as C float, and these declarations
        /// apply no range checks.
        /// </summary>
        [DllImport(SMDisplayDLLName, EntryPoint = "SetPosition", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetPosition(IntPtr pgfxClient, float fXPosRatio, float fYPosRatio);

        [DllImport(SMDisplayDLLName, EntryPoint = "SetSize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetSize(IntPtr pgfxClient, float fSizeRatio);

        [DllImport(SMDisplayDLLName, EntryPoint = "SetOpacity", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetOpacity(IntPtr pgfxClient, float fOpacity);

        [DllImport(SMDisplayDLLName, EntryPoint = "SetBarModel", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetBarModel(IntPtr pgfxClient, int uBarModel);

        [DllImport(SMDisplayDLLName, EntryPoint = "SetBarOpacity", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetBarOpacity(IntPtr pgfxClient, float fBarOpacity);

        [DllImport(SMDisplayDLLName, EntryPoint = "SetBarColor", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr SetBarColor(IntPtr pgfxClient, int uBarRGBColor);

        /// <summary>
        /// CharSet.Unicode marshals the application name as a null-terminated UTF-16 string.
        /// </summary>
        [DllImport(SMDisplayDLLName, EntryPoint = "ApplicationSelected", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ApplicationSelected(IntPtr pgfxClient, string szApplicationName);

        /// <summary>
        /// Both results come back through out parameters, which the native side writes through
        /// pointers.
        /// </summary>
        [DllImport(SMDisplayDLLName, EntryPoint = "CaptureShortcut", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CaptureShortcut(IntPtr pgfxClient, int uBindActionId, out int uBundoundActionId, out int uKeys);

        [DllImport(SMDisplayDLLName, EntryPoint = "CaptureShortcutCancel", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CaptureShortcutCancel(IntPtr pgfxClient);

        /// <summary>
        /// Takes a key value as input and reports its result through one out int.
        /// </summary>
        [DllImport(SMDisplayDLLName, EntryPoint = "BindShortcut", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr BindShortcut(IntPtr pgfxClient, int uKeys, int uBindActionId, out int uBundoundActionId);
    }
}
