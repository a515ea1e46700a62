/*
 * Declares two sequential-layout structs for Win32 security interop, so the marshaller lays out
 * fields in the declared order. The first matches SECURITY_ATTRIBUTES, whose nLength holds the
 * struct size in bytes; the second mirrors a descriptor's header fields.
 */
using System;
using System.Runtime.InteropServices;

namespace TaldaRio.NamedPipes
{
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }

    //
    // Security descriptor
    //
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_DESCRIPTOR
    {
        byte Revision;
        byte Sbz1;
        ushort Control;
        IntPtr Owner;
        IntPtr Group;
        IntPtr Sacl;
        IntPtr Dacl;
    }
}
