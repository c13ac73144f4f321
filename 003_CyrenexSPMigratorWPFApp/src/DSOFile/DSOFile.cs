/*
 * Declares COM interop contracts for OLE document properties. _OleDocumentProperties opens a file
 * and exposes a CustomProperties collection. That collection is walked through a marshalled COM
 * enumerator, and each CustomProperty has a Name and a Value that can be read or written. Each
 * interface is marked ComImport with TypeIdentifier and a GUID, so it is an embedded interop type
 * matched to the COM library by identity, not through a referenced interop assembly.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DSOFile
{
    /// <summary>
    /// Only enumeration is declared here. DispId -4 is the standard COM new-enum identifier, so a
    /// foreach over this collection goes through the COM enumerator.
    /// </summary>
    [Guid("58968145-CF04-4341-995F-2EE093F6ABA3")]
    [TypeIdentifier]
    [DefaultMember("Item")]
    [ComImport]
    public interface CustomProperties : System.Collections.IEnumerable
    {
        #region IEnumerable Members
        /// <summary>
        /// EnumeratorToEnumVariantMarshaler wraps the COM IEnumVARIANT as a .NET IEnumerator; the
        /// new modifier hides the inherited IEnumerable.GetEnumerator.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler,
          MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
        #endregion
    }

    /// <summary>
    /// Value is the default member (DispId 0), exposed as explicit get_Value and set_Value methods
    /// rather than a C# property; Name is read-only.
    /// </summary>
    [Guid("58968145-CF03-4341-995F-2EE093F6ABA3")]
    [TypeIdentifier]
    [DefaultMember("Value")]
    [ComImport]
    public interface CustomProperty
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object get_Value();

        /// <summary>
        /// The value travels as a VARIANT (UnmanagedType.Struct) by ref, so callers must pass a
        /// variable, not a literal.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [SpecialName]
        [DispId(0)]
        void set_Value([In][MarshalAs(UnmanagedType.Struct)] ref object pvValue);

        [DispId(262145)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(262145)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// Document-level interface: Open takes a file name, and CustomProperties and Name are
    /// read-only properties.
    /// </summary>
    [Guid("58968145-CF01-4341-995F-2EE093F6ABA3")]
    [TypeIdentifier]
    [DefaultMember("Name")]
    [ComImport]
    public interface _OleDocumentProperties
    {
        /// <summary>
        /// ReadOnly defaults to false and Options to dsoOptionDefault (0), so Open(path) alone
        /// requests a non-read-only open with no option bits.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(65537)]
        void Open([MarshalAs(UnmanagedType.BStr), In] string sFileName, [In] bool ReadOnly = false, [In] dsoFileOpenOptions Options = dsoFileOpenOptions.dsoOptionDefault);

        [DispId(65543)]
        CustomProperties CustomProperties { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(65543)] [return: MarshalAs(UnmanagedType.Interface)] get; }

        [DispId(0)]
        string Name { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(0)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    /// <summary>
    /// The scope GUID and full type name tie this enum to the COM library's type for type
    /// equivalence.
    /// </summary>
    [TypeIdentifier("58968145-cf00-4341-995f-2ee093f6aba3", "DSOFile.dsoFileOpenOptions")]
    public enum dsoFileOpenOptions
    {
        /// <summary>
        /// Implicit values run 0, 1, 2, and then 4 and 8 are set explicitly, so every non-default
        /// member is a distinct bit; no Flags attribute is applied.
        /// </summary>
        dsoOptionDefault,
        dsoOptionOnlyOpenOLEFiles,
        dsoOptionOpenReadOnlyIfNoWriteAccess,
        dsoOptionDontAutoCreate = 4,
        dsoOptionUseMBCStringsForNewSets = 8
    }
}
