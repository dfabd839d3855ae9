// Stand-in for Outlook, used where there is no Outlook (no Windows, no COM): Outlook's Application and its
// MAPI session, over stand-in data files (XML; the README gives their form). Compiled in on non-Windows builds only.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public class ApplicationClass : Application
    {
        // Every new Application attaches to the one running Outlook, so all instances share one session.
        private static readonly StandInNameSpace Session = new StandInNameSpace();

        public NameSpace GetNamespace(string Type) => Session;
    }

    internal class StandInNameSpace : NameSpace
    {
        private readonly List<StandInStore> _stores = new List<StandInStore>();
        private int _storeCount;

        public void AddStore(object Store)
        {
            _stores.Add(new StandInStore((string)Store, "STORE" + ++_storeCount));
        }

        public void RemoveStore(MAPIFolder Folder)
        {
            _stores.RemoveAll(store => store.GetRootFolder() == Folder);
        }

        public Stores Stores => new StandInCollection<Store>(_stores);

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            var mail = _stores.Where(store => store.StoreID == (string)EntryIDStore)
                .SelectMany(store => store.Mails)
                .FirstOrDefault(item => item.EntryID == EntryIDItem);
            return mail ?? throw new COMException($"The item {EntryIDItem} was not found in store {EntryIDStore}.");
        }
    }
}
