/*
 * Declares a COM interface extending ISRSEndpointInfo3 with two read-only properties: the
 * endpoint's registry path as a BSTR and an integer headset flag, read as connected when nonzero.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MelveVel
{
	[ComImport]
	[Guid("49716D7B-0ED9-442B-8F8A-BF3826BD9B15")]
	[TypeIdentifier]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ISRSEndpointInfo4 : ISRSEndpointInfo3
	{
		[DispId(1610678274)]
		string RegistryPath
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}

		[DispId(1610874880)]
		int HeadsetConnected
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
		}
	}
}
