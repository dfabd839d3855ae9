/*
 * Declares the part of the Outlook COM object model the program calls, as interfaces bound to the
 * real objects by GUID. Control flows from an Application, created through its CoClass, to a
 * NameSpace obtained with GetNamespace. Stores are added, listed and removed through that
 * namespace, and each Store yields a root MAPIFolder whose Items and Folders are enumerated. Mail
 * items expose their fields, attachments and recipients, and are fetched again later by entry and
 * store ID. TypeIdentifier lets the runtime treat each interface as equivalent to another
 * interface with the same GUID.
 */
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Every member here and below carries a DispId so the call can also go through IDispatch. Its
    /// InternalCall accessor has no managed body; the runtime forwards the call to the COM object.
    /// </summary>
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

        /// <summary>
        /// Writes the attachment's content to the file at Path, passed as a BSTR. Callers build the
        /// path and create its directory beforehand.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(104)]
        void SaveAsFile([MarshalAs(UnmanagedType.BStr), In] string Path);

        /// <summary>
        /// Gives access to MAPI properties by schema name. The program reads one string property
        /// through GetProperty and treats any failure as no value.
        /// </summary>
        [DispId(64253)]
        PropertyAccessor PropertyAccessor
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64253)]
            get;
        }
    }

    /// <summary>
    /// Only Count is declared. The attachments themselves are reached by enumerating through
    /// IEnumerable, with each element cast to Attachment.
    /// </summary>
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

    /// <summary>
    /// The CoClass attribute lets code write new Application(), which creates the COM class.
    /// PstService does so in InitializeOutlook and again for each HTML fetch.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("00063001-0000-0000-C000-000000000046"), TypeIdentifier, TypeLibType((short) 0x1040), CoClass(typeof(ApplicationClass))]
    public interface Application
    {
        /// <summary>
        /// PstService passes "MAPI", and the returned namespace is what every store and item call
        /// goes through.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(272)]
        NameSpace GetNamespace([MarshalAs(UnmanagedType.BStr), In] string Type);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("00063002-0000-0000-C000-000000000046"), TypeIdentifier, TypeLibType((short) 0x1040)]
    public interface NameSpace
    {
        /// <summary>
        /// Returns the item as an IDispatch object, which callers cast with as MailItem so non-mail
        /// items give null. EntryIDStore travels as a VARIANT, and callers pass the StoreID saved
        /// on EmailItem.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        [DispId(8457)]
        object GetItemFromID([MarshalAs(UnmanagedType.BStr), In] string EntryIDItem, [MarshalAs(UnmanagedType.Struct), In, Optional] object EntryIDStore);

        /// <summary>
        /// Opens a store from a VARIANT path but returns nothing. Callers then search Stores for
        /// the entry whose FilePath equals that path.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8473)]
        void AddStore([MarshalAs(UnmanagedType.Struct), In] object Store);

        /// <summary>
        /// Takes the store's root folder, not the Store itself, so callers pass
        /// store.GetRootFolder().
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8474)]
        void RemoveStore([MarshalAs(UnmanagedType.Interface), In] MAPIFolder Folder);

        [DispId(64216)]
        Stores Stores
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(64216)]
            get;
        }
    }

    /// <summary>
    /// No members are declared. The collection is only enumerated, and its elements are cast to
    /// Store.
    /// </summary>
    [ComImport, DefaultMember("Item"), Guid("000630C6-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsDual), TypeIdentifier, TypeLibType((short) 0x1050)]
    public interface Stores : IEnumerable
    {
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("000630C7-0000-0000-C000-000000000046"), TypeIdentifier, TypeLibType((short) 0x1040)]
    public interface Store
    {
        /// <summary>
        /// Compared by exact, case-sensitive string equality with the path given to AddStore, so a
        /// path spelled differently finds no store.
        /// </summary>
        [DispId(64221)]
        string FilePath
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(64221)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        [DispId(64219)]
        MAPIFolder GetRootFolder();
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("00063006-0000-0000-C000-000000000046"), TypeIdentifier, TypeLibType((short) 0x1040)]
    public interface MAPIFolder
    {
        /// <summary>
        /// Count is read before enumerating so progress can be turned into a percentage. Elements
        /// may be non-mail objects, so callers type-test each one.
        /// </summary>
        [DispId(12544)]
        Items Items
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(12544)]
            get;
        }

        [DispId(8451)]
        Folders Folders
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(8451)]
            get;
        }

        [DispId(12289)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(12289)]
            get;
        }

        [DispId(12552)]
        string StoreID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(12552)]
            get;
        }
    }

    [ComImport, DefaultMember("Item"), Guid("00063041-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsDual), TypeIdentifier, TypeLibType((short) 0x1050)]
    public interface Items : IEnumerable
    {
        [DispId(80)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(80)]
            get;
        }
    }

    [ComImport, DefaultMember("Item"), Guid("00063040-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsDual), TypeIdentifier, TypeLibType((short) 0x1050)]
    public interface Folders : IEnumerable
    {
        [DispId(80)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(80)]
            get;
        }
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("00063034-0000-0000-C000-000000000046"), TypeIdentifier, TypeLibType((short) 0x1040)]
    public interface MailItem
    {
        [DispId(55)]
        string Subject
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(55)]
            get;
        }

        [DispId(3098)]
        string SenderName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(3098)]
            get;
        }

        /// <summary>
        /// SentOn is the displayed date for sent items, and ReceivedTime for all others.
        /// </summary>
        [DispId(57)]
        DateTime SentOn
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(57)]
            get;
        }

        [DispId(3590)]
        DateTime ReceivedTime
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(3590)]
            get;
        }

        [DispId(63509)]
        Attachments Attachments
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(63509)]
            get;
        }

        [DispId(61470)]
        string EntryID
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(61470)]
            get;
        }

        /// <summary>
        /// Typed dynamic, so members such as StoreID read on it are resolved at run time through
        /// IDispatch, with no compile-time check.
        /// </summary>
        [DispId(61441)]
        dynamic Parent
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            [DispId(61441)]
            get;
        }

        [DispId(63508)]
        Recipients Recipients
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(63508)]
            get;
        }

        [DispId(3103)]
        string SenderEmailAddress
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(3103)]
            get;
        }

        [DispId(62468)]
        string HTMLBody
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(62468)]
            get;
        }

        /// <summary>
        /// Type is optional and travels as a VARIANT. Callers pass the boxed OlSaveAsType.olMSG.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(61521)]
        void SaveAs([MarshalAs(UnmanagedType.BStr), In] string Path, [MarshalAs(UnmanagedType.Struct), In, Optional] object Type);
    }

    [ComImport, Guid("0006303B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsDual), TypeIdentifier, TypeLibType((short) 0x1050)]
    public interface Recipients : IEnumerable
    {
        [DispId(80)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(80)]
            get;
        }

        /// <summary>
        /// Index is 1-based in Outlook collections. EmailItem reads Recipients[1] only after
        /// checking that Count is above zero.
        /// </summary>
        [DispId(81)]
        Recipient this[[MarshalAs(UnmanagedType.Struct), In] object Index]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            [DispId(81)]
            get;
        }
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("00063045-0000-0000-C000-000000000046"), TypeIdentifier, TypeLibType((short) 0x1040)]
    public interface Recipient
    {
        [DispId(12291)]
        string Address
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(12291)]
            get;
        }
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("0006302D-0000-0000-C000-000000000046"), TypeIdentifier, TypeLibType((short) 0x1040)]
    public interface PropertyAccessor
    {
        /// <summary>
        /// Returns the property as a VARIANT converted to object. Callers use as string, so a value
        /// of another type becomes null.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        [DispId(64251)]
        object GetProperty([MarshalAs(UnmanagedType.BStr), In] string SchemaName);
    }

    /// <summary>
    /// Only the member that SaveAs is called with is declared. Its value is passed as an integer
    /// inside a VARIANT, so it must match the type library's numbering.
    /// </summary>
    public enum OlSaveAsType
    {
        olMSG = 3
    }
}
