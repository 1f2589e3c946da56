// Replacement for the app's entitlement services: account sync (favourites, notes, policy
// acceptances and the entitlements the data folder grants) and the in-house analytics events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ReplacementServer
{
    /// <summary>
    /// The entitlement services: each user's account (favourites, notes, policy acceptances) kept in
    /// state/accounts, the entitlements the data folder grants, and the analytics events the app
    /// sends, appended to state/events.xml. Record IDs come from one counter per record type across
    /// all users (state/ids.xml), so no ID is ever given twice.
    /// </summary>
    public class AccountService
    {
        private static readonly string[] Lists = { "favourite", "annotation", "policyAcceptance" };

        private readonly string AccountsFolder;
        private readonly string EventsFile;
        private readonly string IdsFile;
        private readonly Users Users;
        private readonly object Lock = new object();

        public AccountService(string dataFolder, Users users)
        {
            AccountsFolder = Path.Combine(dataFolder, "state", "accounts");
            EventsFile = Path.Combine(dataFolder, "state", "events.xml");
            IdsFile = Path.Combine(dataFolder, "state", "ids.xml");
            Users = users;
            Directory.CreateDirectory(AccountsFolder);
        }

        /// <summary>
        /// Stores what the app sends and answers with the user's account. A record the app made
        /// gets an ID of the server's, and the app's temporary ID comes back for deletion; records
        /// the app deleted, and entitlements the data folder no longer grants, are kept as deleted
        /// and listed in every answer, so each of the user's phones drops them.
        /// </summary>
        public string Sync(User user, string accountXml)
        {
            var sent = XElement.Parse(accountXml);
            lock (Lock)
            {
                string file = Path.Combine(AccountsFolder, user.Id + ".xml");
                var stored = File.Exists(file) ? XElement.Load(file) : new XElement("account");
                var reply = new XElement("account");
                if (sent.Element("customData") != null)
                    stored.SetElementValue("customData", (string)sent.Element("customData"));
                reply.Add(new XElement("customData", (string)stored.Element("customData") ?? ""));

                foreach (var name in Lists)
                {
                    var storedList = stored.Element(name + "List") ?? new XElement(name + "List");
                    var replyList = new XElement(name + "List");
                    var sentList = sent.Element(name + "List");
                    foreach (var id in sentList?.Elements(name + "IDToDelete").Select(e => (long)e) ?? Enumerable.Empty<long>())
                        Delete(storedList, name, id);
                    foreach (var item in sentList?.Elements(name) ?? Enumerable.Empty<XElement>())
                    {
                        long id = (long)item.Element(name + "ID");
                        if (id <= 0)
                        {
                            replyList.Add(new XElement(name + "IDToDelete", id));
                            id = NewID(name);
                            item.SetElementValue(name + "ID", id);
                        }
                        storedList.Elements(name).Where(e => (long)e.Element(name + "ID") == id).Remove();
                        item.SetElementValue("username", user.Id);
                        if ((bool?)item.Element("deleted") != true)
                            storedList.Add(Ordered(item));
                        else
                            Delete(storedList, name, id);
                    }
                    stored.Element(name + "List")?.Remove();
                    stored.Add(storedList);
                    replyList.AddFirst(storedList.Elements());
                    reply.Add(replyList);
                }
                if (stored.Element("entitlementList") == null)
                    stored.Add(new XElement("entitlementList"));
                UpdateEntitlements(user, stored.Element("entitlementList"));
                reply.Add(new XElement(stored.Element("entitlementList")));
                stored.Save(file);
                return reply.ToString();
            }
        }

        public void SaveEvents(string eventsXml)
        {
            lock (Lock)
            {
                var events = File.Exists(EventsFile) ? XElement.Load(EventsFile) : new XElement("events");
                events.Add(XElement.Parse(eventsXml).Elements("event"));
                events.Save(EventsFile);
            }
        }

        /// <summary>
        /// A note's deleted flag is read from its JSON, so the JSON must come before it; the dates
        /// come last, as the app reads a record as changed by the user when a field is set after
        /// its modification date.
        /// </summary>
        private static XElement Ordered(XElement item)
        {
            foreach (var name in new[] { "dateTimeCreated", "dateTimeModified" })
            {
                var date = item.Element(name);
                date?.Remove();
                item.Add(date);
            }
            var json = item.Element("json");
            if (json != null)
            {
                json.Remove();
                item.AddFirst(json);
            }
            return item;
        }

        private static void Delete(XElement storedList, string name, long id)
        {
            storedList.Elements(name).Where(e => (long)e.Element(name + "ID") == id).Remove();
            if (!storedList.Elements(name + "IDToDelete").Any(e => (long)e == id))
                storedList.Add(new XElement(name + "IDToDelete", id));
        }

        /// <summary>
        /// The next ID of the record type; the caller holds the lock.
        /// </summary>
        private long NewID(string name)
        {
            var ids = File.Exists(IdsFile) ? XElement.Load(IdsFile) : new XElement("ids");
            long id = ((long?)ids.Element(name) ?? 0) + 1;
            ids.SetElementValue(name, id);
            ids.Save(IdsFile);
            return id;
        }

        /// <summary>
        /// Adds to the entitlements sent to the user before one for each SKU newly granted, and
        /// marks those no longer granted as deleted.
        /// </summary>
        private void UpdateEntitlements(User user, XElement list)
        {
            var granted = Users.Entitlements(user);
            foreach (var withdrawn in list.Elements("entitlement").Where(e => !granted.Contains((string)e.Element("sku"))).ToList())
                Delete(list, "entitlement", (long)withdrawn.Element("entitlementID"));
            foreach (var sku in granted.Where(sku => !list.Elements("entitlement").Any(e => (string)e.Element("sku") == sku)))
                list.Add(new XElement("entitlement",
                    new XElement("entitlementID", NewID("entitlement")),
                    new XElement("sku", sku),
                    new XElement("source", "ServerGranted"),
                    new XElement("deleted", false),
                    new XElement("username", user.Id),
                    new XElement("dateTimeCreated", "2024-01-01 00:00:00"),
                    new XElement("dateTimeModified", "2024-01-01 00:00:00")));
        }
    }
}
