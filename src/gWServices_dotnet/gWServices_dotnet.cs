/*
 * Declares three COM interop interfaces that let .NET code call a COM server. None of them has a
 * managed implementation: each accessor and method is marked InternalCall with the Runtime code
 * type, so the runtime forwards the call to the COM object. A caller gets a COM object, casts it
 * to one of these interfaces, and the cast works only if the object accepts the interface's Guid
 * on QueryInterface. Strings cross as BSTRs, object values as VARIANTs, and typed members as
 * interface pointers. Both IGWBusinessServices7 and IGWDataService7 expose a read/write
 * SessionTicket string.
 */
namespace gWServices_dotnet
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Interop type matched to the registered COM type by its Guid, so the Guid and DispIds must
    /// match the server's type library exactly or calls fail at run time.
    /// </summary>
    [ComImport, Guid("A6B73346-642F-41F1-8339-B7F0E3F0E2B7")]
    public interface IGWBusinessServices7
    {
        /// <summary>
        /// The getter and setter share DispId 42000; that shared id is how COM pairs a property's
        /// get and put into one property.
        /// </summary>
        [DispId(42000)]
        string SessionTicket { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(42000)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(42000)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
        [DispId(42001)]
        object TeamFilter { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(42001)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(42001)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        /// <summary>
        /// Read-only. The returned pointer is wrapped in a runtime callable wrapper, which keeps
        /// the COM object alive while the managed reference is reachable.
        /// </summary>
        [DispId(43700)]
        IDocuments3 Documents { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(43700)] [return: MarshalAs(UnmanagedType.Interface)] get; }
    }

    /// <summary>
    /// Has no InterfaceType attribute, so the runtime treats it as a dual interface. For vtable
    /// calls, the order of members in the declaration sets their slots, so reordering or inserting
    /// members changes which server method runs.
    /// </summary>
    [ComImport, Guid("91421A17-8C1E-4E05-A158-D2C71CAE4941")]
    public interface IGWCentralService7
    {
        /// <summary>
        /// Read-only BSTR, returned as a managed string.
        /// </summary>
        [DispId(30914)]
        string Databases { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(30914)] get; }
    }

    [ComImport, Guid("9712B27C-A71F-4B7A-908E-BD5468C30312")]
    public interface IGWDataService7
    {
        /// <summary>
        /// Read-only and returned as an interface pointer.
        /// </summary>
        [DispId(30003)]
        IRelationManager4 RelationManager { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30003)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(30007)]
        string SessionTicket { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(30007)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30007)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// The query goes across as a BSTR and FireHose as a VARIANT_BOOL, which is the default COM
        /// marshaling for bool. The VARIANT result is unpacked into whatever managed type it holds,
        /// so callers must test its type before casting.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Struct)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(30008)]
        object Open([In, MarshalAs(UnmanagedType.BStr)] string QueryStr, [In] bool FireHose);
        /// <summary>
        /// IndexerName makes this indexer visible to other .NET languages as a FieldValue property.
        /// C# callers write service[fieldName], and values in both directions travel as VARIANTs.
        /// </summary>
        [IndexerName("FieldValue")]
        [DispId(30009)]
        object this[[In, MarshalAs(UnmanagedType.BStr)] string FieldName] { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30009)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30009)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }

        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(30010)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetAddnewGUID();
        [DispId(30019)]
        int AbsolutePosition { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30019)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30019)] [param: In] set; }
        [DispId(30023)]
        int MaxRecords { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30023)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30023)] [param: In] set; }
        [DispId(30024)]
        int RecordCount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30024)] get; }
        /// <summary>
        /// Both parameters are marked Optional. A C# caller may omit them, and the compiler then
        /// passes Type.Missing, which reaches the server as a VARIANT marked as a missing argument.
        /// </summary>
        [DispId(30025)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void AddNew([MarshalAs(UnmanagedType.Struct), In, Optional] object FieldList, [In, MarshalAs(UnmanagedType.Struct), Optional] object Values);
        /// <summary>
        /// Fields and Values follow the same Optional rule as AddNew.
        /// </summary>
        [DispId(30037)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        void Update([MarshalAs(UnmanagedType.Struct), Optional, In] object Fields, [MarshalAs(UnmanagedType.Struct), Optional, In] object Values);
        [DispId(30049)]
        object RowCollect { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30049)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30049)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }

        /// <summary>
        /// The result arrives as a VARIANT_BOOL and is converted to a managed bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30053)]
        bool Empty();
        [DispId(30055)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        int BeginTrans();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(30061)]
        void CommitTrans();
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [DispId(30062)]
        void RollbackTrans();
        [DispId(30015)]
        int FieldCount { [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30015)] get; }

        /// <summary>
        /// C# cannot declare a named property that takes an argument. It is declared instead as a
        /// SpecialName get_FieldInfo accessor and called as a method with the field passed in a
        /// VARIANT.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(30064)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), SpecialName]
        IFieldInfo get_FieldInfo([MarshalAs(UnmanagedType.Struct), In] object Field);
        /// <summary>
        /// Uses DispId 30066, not the 42001 used by IGWBusinessServices7.TeamFilter, because
        /// DispIds belong to each interface separately.
        /// </summary>
        [DispId(30066)]
        object TeamFilter { [DispId(30066), MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)] [return: MarshalAs(UnmanagedType.Struct)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(30066)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        /// <summary>
        /// The table name is passed as a BSTR and the GUID as a VARIANT. The result is a VARIANT
        /// whose contents the caller must inspect.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(40072)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetOwnerRelationArray([In, MarshalAs(UnmanagedType.BStr)] string TableName, [MarshalAs(UnmanagedType.Struct), In] object GUID);
        /// <summary>
        /// Read/write BSTR property whose get and put share DispId 40073.
        /// </summary>
        [DispId(40073)]
        string JournalUserName { [return: MarshalAs(UnmanagedType.BStr)] [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(40073)] get; [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime), DispId(40073)] [param: In, MarshalAs(UnmanagedType.BStr)] set; }
    }
}
