using System.Runtime.InteropServices;

namespace cliext
{
    /// <summary>
    /// The vendor-ID cache of AudioSupport: APO registry path to its table of vendor IDs.
    /// </summary>
    internal class ApoPathMap : impl.StringMap<VendorIdTable>
    {
        public ApoPathIterator find(string _Keyval)
        {
            ApoPathIterator _Where = new ApoPathIterator();
            _Where._Mynode = _Find(_Keyval);
            return _Where;
        }
    }

    /// <summary>
    /// Vendor ID to whether a render endpoint's property names it.
    /// </summary>
    internal class VendorIdTable : impl.StringMap<bool>
    {
        public VendorIdIterator find(string _Keyval)
        {
            VendorIdIterator _Where = new VendorIdIterator();
            _Where._Mynode = _Find(_Keyval);
            return _Where;
        }
    }

    internal struct ApoPathIterator
    {
        internal impl.StringMapNode<VendorIdTable> _Mynode;

        [return: MarshalAs(UnmanagedType.U1)]
        public bool equal_to(ref ApoPathIterator _Right)
        {
            return _Mynode == _Right._Mynode;
        }
    }

    internal struct VendorIdIterator
    {
        internal impl.StringMapNode<bool> _Mynode;

        [return: MarshalAs(UnmanagedType.U1)]
        public bool equal_to(ref VendorIdIterator _Right)
        {
            return _Mynode == _Right._Mynode;
        }
    }

    namespace impl
    {
        internal struct StringMapValue<TValue>
        {
            public string first;
            public TValue second;
        }

        internal class StringMapNode<TValue>
        {
            internal StringMapNode<TValue> _Next;
            internal StringMapValue<TValue> _Value;
        }

        /// <summary>
        /// A map keyed by string, each key once, in the ascending order of Module1.StringLess. The nodes
        /// form a ring through _Myhead, which holds no value and is the end position.
        /// </summary>
        internal class StringMap<TValue>
        {
            internal StringMapNode<TValue> _Myhead;

            public StringMap()
            {
                _Myhead = new StringMapNode<TValue>();
                _Myhead._Next = _Myhead;
            }

            /// <summary>
            /// Reading a missing key inserts it with the default value, as the STL map does.
            /// </summary>
            public TValue this[string _Keyval]
            {
                get { return _Insert(_Keyval)._Value.second; }
                set { _Insert(_Keyval)._Value.second = value; }
            }

            /// <summary>
            /// The node holding _Keyval, or _Myhead when there is none.
            /// </summary>
            internal StringMapNode<TValue> _Find(string _Keyval)
            {
                StringMapNode<TValue> _Before = _Lbound(_Keyval);
                if (_Before._Next != _Myhead && !Module1.StringLess(_Keyval, _Before._Next._Value.first))
                {
                    return _Before._Next;
                }
                return _Myhead;
            }

            private StringMapNode<TValue> _Insert(string _Keyval)
            {
                StringMapNode<TValue> _Before = _Lbound(_Keyval);
                if (_Before._Next == _Myhead || Module1.StringLess(_Keyval, _Before._Next._Value.first))
                {
                    StringMapNode<TValue> _Node = new StringMapNode<TValue>();
                    _Node._Value.first = _Keyval;
                    _Node._Next = _Before._Next;
                    _Before._Next = _Node;
                }
                return _Before._Next;
            }

            /// <summary>
            /// The node before the first key that is not less than _Keyval.
            /// </summary>
            private StringMapNode<TValue> _Lbound(string _Keyval)
            {
                StringMapNode<TValue> _Before = _Myhead;
                while (_Before._Next != _Myhead && Module1.StringLess(_Before._Next._Value.first, _Keyval))
                {
                    _Before = _Before._Next;
                }
                return _Before;
            }
        }
    }
}
