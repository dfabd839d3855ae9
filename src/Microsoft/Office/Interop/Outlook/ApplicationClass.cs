/*
 * Imports a COM class by its GUID, so constructing it creates that COM object.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System.Runtime.InteropServices;

    [ComImport, Guid("0006F03A-0000-0000-C000-000000000046")]
    public class ApplicationClass
    {
    }
}
