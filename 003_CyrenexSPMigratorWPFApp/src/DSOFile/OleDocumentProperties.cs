using System.Runtime.InteropServices;

namespace DSOFile
{
    /// <summary>
    /// The class interface of the DSOFile OleDocumentProperties COM class (CLSID
    /// 58968145-CF05-...): an instance made from that CLSID is used through it.
    /// </summary>
    [Guid("58968145-CF01-4341-995F-2EE093F6ABA3")]
    [CoClass(typeof(object))]
    [TypeIdentifier]
    [ComImport]
    public interface OleDocumentProperties : _OleDocumentProperties
    {
    }
}
