/*
 * Declares a COM interface through which managed code drives a Windows Script Host shortcut
 * object. The runtime routes each property and call to the COM object by its dispatch ID, and
 * converts strings to and from BSTRs. A caller obtains an instance from the shell's shortcut
 * factory, sets the properties, then calls Save to write the shortcut file.
 */
namespace IWshRuntimeLibrary
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The Guid must match the COM interface's identifier exactly. TypeIdentifier lets this local
    /// declaration be treated as equivalent to the same interface declared in another assembly.
    /// DefaultMember names FullName, which matches dispatch ID 0.
    /// </summary>
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B"), TypeIdentifier("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B", "IWshRuntimeLibrary.IWshShortcut"), ComImport, DefaultMember("FullName")]
    public interface IWshShortcut
    {
        [DispId(0)]
        string FullName
        {
            // InternalCall with the Runtime code type means these accessors have no managed body;
            // the CLR's COM interop layer supplies the call.
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        [DispId(0x3e9)]
        string Description
        {
            [DispId(0x3e9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x3e9)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        [DispId(0x3eb)]
        string IconLocation
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0x3eb), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [DispId(0x3eb), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        [DispId(0x3ed)]
        string TargetPath
        {
            [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(0x3ed), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        [DispId(0x3ef)]
        string WorkingDirectory
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0x3ef), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            get;
            [DispId(0x3ef), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// Property changes are not written to disk until Save is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(0x7d1)]
        void Save();
    }
}
