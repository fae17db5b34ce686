/*
 * Mirrors the Win32 NETRESOURCE structure passed by reference to WNetAddConnection2. The fields
 * must stay in this order because the struct is laid out sequentially, and the strings are
 * marshalled as wide pointers to match the Unicode entry point.
 */
using System;
using System.Runtime.InteropServices;

    internal struct NetResource
    {
        public int Scope;
        public int Type;
        public int DisplayType;
        public int Usage;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string LocalName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string RemoteName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Comment;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Provider;
    }
