// Part of the Outlook stand-in, used where there is no Outlook: Mono's Marshal.ReleaseComObject throws for objects
// that are not COM objects, and the stand-in's are not. In the stand-in build PstService's Marshal.ReleaseComObject
// calls bind to this class, as a type of the enclosing namespace wins over a using directive.
namespace PSTInsight
{
    static class Marshal
    {
        // The stand-in holds no COM references, so there is nothing to release.
        public static int ReleaseComObject(object o) => 0;
    }
}
