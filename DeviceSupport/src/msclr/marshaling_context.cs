/*
 * Tracks unmanaged memory made while turning managed strings into native form, and frees it on
 * Dispose. marshal_context keeps a list of objects, and disposing it calls Dispose on each entry
 * that implements IDisposable. MarshaledStringHolder copies a managed string into unmanaged UTF-16
 * memory, writes the address into a caller's pointer, and frees that memory when disposed. The
 * cliext part holds empty tag and marker classes, a comparer holder, and a string-keyed map helper
 * that orders pairs by their keys through a stored delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC.StlClr;

namespace msclr
{
	namespace interop
	{
		internal class context_node_base
		{
		/// <summary>
		/// Static flag shared by every derived holder; it starts as true and nothing here changes
		/// it.
		/// </summary>
		public static bool _Needs_Context = true;
		};

		///
		/// <summary>
		/// The <c>marshal_context</c> class keeps track of the objects
		/// to dispose after marshaling.
		/// </summary>
		///
		internal class marshal_context : IDisposable
		{
		/// <summary>
		/// Entries are disposed in list order when the context is disposed; entries that are not
		/// IDisposable are left alone.
		/// </summary>
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		// destructor
		protected virtual void Dispose(bool disposing)
			{
						if (disposing)
						{
							ReleaseCleanUpList();
						}
			}

		void ReleaseCleanUpList()
		{
		LinkedList<object>.Enumerator enumerator;
		IDisposable dtor;
		enumerator = _clean_up_list.GetEnumerator();
		// MoveNext runs before the first read, so an empty list disposes nothing.
		if (enumerator.MoveNext())
			do
				{
				// The as cast yields null for a non-disposable entry, so that entry is skipped
				// instead of throwing.
				dtor = enumerator.Current as IDisposable;
				if (dtor != null) 
					dtor.Dispose();
				} while (enumerator.MoveNext());
		}

		// default constructor
		public marshal_context()
			{
			}

		public void Dispose()
			{
			Dispose(true);
			GC.SuppressFinalize(this);
			}
		};

		internal class NativePointerHolder : context_node_base, IDisposable
			{
			/// <summary>
			/// Pointer handed to Module1.FreeNativeString when the holder is disposed.
			/// </summary>
			private unsafe sbyte *_ptr;

		private unsafe void FreeNativeString()
			{	// destroy string
			Module1.FreeNativeString(_ptr);
			}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose(bool disposing)
			{
						// Both branches free the same pointer; the else path just goes through the
						// private wrapper.
						if (disposing)
						{
							Module1.FreeNativeString(_ptr);
						}
						else
						{
							FreeNativeString();
						}
			}
		public void Dispose()
			{
			Dispose(true);
			GC.SuppressFinalize(this);
			}
		};


		internal class MarshaledStringHolder : context_node_base, IDisposable
			{
			private IntPtr _ip;
		public unsafe MarshaledStringHolder(char** _to_object, string _from_object)
			{
			// StringToHGlobalUni allocates a null-terminated UTF-16 copy and returns IntPtr.Zero
			// for a null string.
			_ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)_ip.ToPointer();
			}

		void FreeString()
		{	// destroy string
			// The zero check skips freeing when nothing was allocated, for example when the source
			// string was null.
			if (_ip != System.IntPtr.Zero)
				Marshal.FreeHGlobal(_ip);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
			{
				// The buffer is freed whether or not disposing is true.
				FreeString();
			}
		public void Dispose()
			{
			Dispose(true);
			GC.SuppressFinalize(this);
			}
		};
	};
};

namespace cliext
{
	/// <summary>
	/// Constructors do nothing, and copy constructors ignore their argument.
	/// </summary>
	internal class input_iterator_tag
		{
		public input_iterator_tag(input_iterator_tag _Right)
			{
			}

		public input_iterator_tag()
			{
			}
		};

	internal class output_iterator_tag
		{
		public output_iterator_tag(output_iterator_tag _Right)
			{
			}

		public output_iterator_tag()
			{
			}
		};

	internal class _Int_iterator_tag
		{
		public _Int_iterator_tag(_Int_iterator_tag _Right)
			{
			}

		public _Int_iterator_tag()
			{
			}
		};

	internal class ContainerMarkerR
		{
		public ContainerMarkerR()
			{
			}
		};

	internal class ContainerMarkerU
		{
		public ContainerMarkerU()
			{
			}
		};

	internal class ContainerMarkerV
		{
		public ContainerMarkerV()
			{
			}
		};

	internal class ContainerMarkerW
		{
		public ContainerMarkerW()
			{
			}
		};

	internal class ContainerMarkerY
		{
		public ContainerMarkerY()
			{
			}
		};

	internal class ComparerHolder
		{
			/// <summary>
			/// Stored as given, with no null check.
			/// </summary>
			internal IComparer _Mycomp;

		public ComparerHolder(IComparer _Comp)
			{	// construct with value
			_Mycomp = _Comp;
			}
		};

	internal struct AlwaysTrueFlagAp
		{
			public static bool value = true;
		};

	internal struct AlwaysTrueFlagAr
		{
			public static bool value = true;
		};

	namespace impl
		{
		internal class StringKeyedMap
		{
		internal BinaryDelegate<string, string, bool> comp;

		/// <summary>
		/// Both constructors set this to false.
		/// </summary>
		internal bool _Multi;	// TRUE if multiset

			public StringKeyedMap(BinaryDelegate<string, string, bool> _Pred)
			{	// construct from comparator
			comp = _Pred;
			_Multi = false;
			}

		public StringKeyedMap()
			{	// construct with the default comparator
			// The default ordering uses Module1.StringLess.
			comp = new BinaryDelegate<string, string, bool>(Module1.StringLess);
			_Multi = false;
			}

		public BinaryDelegate<string, string, bool> key_comp()
			{	// return stored comparator object
			return comp;
			}

		public BinaryDelegate<GenericPair<string, VendorIdTable>, GenericPair<string, VendorIdTable>, bool> value_comp()
			{	// return comparator for element values
			// Each call wraps _Value_compare in a new delegate bound to this map's comp.
			return new BinaryDelegate<GenericPair<string, VendorIdTable>, GenericPair<string, VendorIdTable>, bool>(_Value_compare);
			}

		public static string get_key(ref GenericPair<string, VendorIdTable> _Val)
			{	// extract key from element value
			return _Val.first;
			}

		/// <summary>
		/// Does nothing; pair values need no cleanup here.
		/// </summary>
		public static void unmake_value(ref GenericPair<string, VendorIdTable> _Val)
			{	// destroy sequence element value
			}

		[return: MarshalAs(UnmanagedType.U1)]
		internal bool _Value_compare(GenericPair<string, VendorIdTable> _Left, GenericPair<string, VendorIdTable> _Right)
			{	// test if _Left precedes _Right by comparing just keys
					// Only the string keys are compared and the VendorIdTable halves are ignored,
					// so with a strict-less comp two pairs keyed "a" and "a" give false both ways.
					return comp(_Left.first, _Right.first);
			}
		};
		}
};
