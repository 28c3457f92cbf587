/*
 * Declares two COM interfaces for managed callers. ComImport with Guid binds each one to its COM
 * interface ID, and the InternalCall/Runtime attributes mean the members have no managed body and
 * are dispatched through COM.
 */
namespace gWServices_dotnet
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, Guid("EF350BFA-F973-47F7-A7E5-336C8CAD2913")]
    public interface IDocuments3
    {
        /// <summary>
        /// Strings are marshalled as BSTR and object parameters as VARIANT. The ref parameters are
        /// in/out, so CheckOutFile fills FileBuffer and CheckInFileEx2 can write back
        /// ArchiveAccessMode and FileName.
        /// </summary>
        [DispId(0xaab5), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool AddFile([In, MarshalAs(UnmanagedType.BStr)] string FileName, [In, MarshalAs(UnmanagedType.Struct)] object FileBuffer, [In] bool KeepCheckedOut);
        [DispId(0xaab7), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void CheckOutFile([In, MarshalAs(UnmanagedType.Struct)] object GUID, [In, Out, MarshalAs(UnmanagedType.Struct)] ref object FileBuffer);
        [DispId(0xaace), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        bool CheckInFileEx2([In, MarshalAs(UnmanagedType.Struct)] object GUID, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string ArchiveAccessMode, [In, MarshalAs(UnmanagedType.Struct)] object FileBuffer, [In] bool KeepCheckedOut, [In] bool VersionNow, [In, MarshalAs(UnmanagedType.Struct)] object Comment, [In, Out, MarshalAs(UnmanagedType.BStr)] ref string FileName);
    }

    [ComImport, Guid("8B80B891-99CF-4706-AFA6-BCB9AA6E9D8A")]
    public interface IFieldInfo
    {
        /// <summary>
        /// Read-only property whose getter carries the same DispId as the property itself.
        /// </summary>
        [DispId(0x7aa9)]
        string FieldName { [DispId(0x7aa9), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
