/*
 * Local COM interface declarations for Visual Studio project automation types, marked with
 * TypeIdentifier so the runtime treats them as equivalent to the real interfaces with the same
 * GUIDs. Each interface declares only a few members, and each member keeps its dispatch id so
 * calls bind to the right COM member. ProjectService casts a project's automation Object to
 * VSProject in order to call Refresh.
 */
namespace VSLangProj
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("35D6FB50-35B6-4C81-B91C-3930B0D95386")]
    [TypeIdentifier]
    public interface Reference
    {

        string Name
        {
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(5)]
            get;
        }
    }

    [ComImport]
    [Guid("B8758EE4-0553-4BC9-8432-440449D35C14")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    public interface References : IEnumerable
    {

        /// <summary>
        /// The custom marshaler turns the COM enumerator into an IEnumerator, so the collection can
        /// be used with foreach.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(
            UnmanagedType.CustomMarshaler,
            MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Reference Add([In, MarshalAs(UnmanagedType.BStr)] string bstrPath);
    }

    [ComImport]
    [Guid("2CFB826F-F6BF-480D-A546-95A0381CC411")]
    [TypeIdentifier]
    public interface VSProject
    {

        References References
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(1)]
            get;
        }

        [DispId(9)]
        void Refresh();
    }
}
