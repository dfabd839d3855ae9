namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("00063007-0000-0000-C000-000000000046"), TypeIdentifier, TypeLibType((short) 0x1040)]
    public interface Attachment
    {
        [DispId(14084)]
        string FileName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(14084)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(104)]
        void SaveAsFile([MarshalAs(UnmanagedType.BStr), In] string Path);

        [DispId(64253)]
        PropertyAccessor PropertyAccessor
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64253)]
            get;
        }
    }

    [ComImport, DefaultMember("Item"), Guid("0006303C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsDual), TypeIdentifier, TypeLibType((short) 0x1050)]
    public interface Attachments : IEnumerable
    {
        [DispId(80)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(80)]
            get;
        }
    }
}
