// Replacement for the app's content API: the sample apps' updates, their resources zipped, and the
// pages of in-app browser tiles.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace ReplacementServer
{
    /// <summary>
    /// The content API. Each sample app is one appModel document (apps/NAME/app.xml) in the app's
    /// own XML; resources are folders under apps/NAME/resources, zipped when asked for. An update
    /// holds the items modified after the date the app sends, and the deletions (the
    /// "...IDToDelete" elements, dated by their "deleted" attribute) made after it; with no date
    /// it holds every item.
    /// </summary>
    public class ContentService
    {
        private static readonly Regex SafeName = new Regex("^[A-Za-z0-9_.-]+$");
        private static readonly DateTimeOffset ZipTime = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);

        private readonly string DataFolder;
        private readonly Users Users;

        public ContentService(string dataFolder, Users users)
        {
            DataFolder = dataFolder;
            Users = users;
        }

        public string AppFor(string host)
        {
            if (host == "content.example" || host == "dev-cc.apphub.example")
                return "sample";
            const string preflight = "-cc.apphub.example";
            if (host.EndsWith(preflight))
            {
                string name = host.Substring(0, host.Length - preflight.Length);
                if (SafeName.IsMatch(name) && File.Exists(AppFile(name)))
                    return name;
            }
            return null;
        }

        public string Updates(string app, string since)
        {
            var model = XDocument.Load(AppFile(app)).Root;
            if (string.IsNullOrEmpty(since))
                since = null;
            foreach (var list in model.Elements().ToList())
            {
                if (list.Name == "AppDefaults")
                {
                    if (since != null && !After((string)list.Element("dateTimeModified"), since))
                        list.Remove();
                    continue;
                }
                foreach (var item in list.Elements().ToList())
                {
                    bool deletion = item.Name.LocalName.EndsWith("IDToDelete");
                    bool send = deletion
                        ? since != null && After((string)item.Attribute("deleted"), since)
                        : since == null || After((string)item.Element("dateTimeModified"), since);
                    if (!send)
                        item.Remove();
                    else if (deletion)
                        item.RemoveAttributes();
                    else if (list.Name == "resourceList")
                        item.SetElementValue("bites", Zip(app, (string)item.Element("resourceUUID"))?.Length ?? 0);
                }
                if (!list.HasElements)
                    list.Remove();
            }
            return model.ToString();
        }

        /// <summary>
        /// The resource's folder as a zip; 403 when a tile that shows it needs a sign-in or an
        /// entitlement the caller does not have.
        /// </summary>
        public IResult Resource(string app, string uuid, User user)
        {
            var model = XDocument.Load(AppFile(app)).Root;
            var resource = model.Element("resourceList")?.Elements("resource").FirstOrDefault(r => (string)r.Element("resourceUUID") == uuid);
            byte[] zip = resource == null ? null : Zip(app, uuid);
            if (zip == null)
                return Results.NotFound();
            if (!MayOpen(model, (string)resource.Element("resourceID"), user))
                return Results.StatusCode(StatusCodes.Status403Forbidden);
            return Results.Bytes(zip, "application/zip");
        }

        public IResult Page(string app, string file)
        {
            string path = Path.Combine(DataFolder, "apps", app, "pages", file);
            return SafeName.IsMatch(file) && File.Exists(path) ? Results.Content(File.ReadAllText(path), "text/html") : Results.NotFound();
        }

        /// <summary>
        /// The access rules of the app's tiles: sign-in tiles need a user, entitlement tiles a user
        /// with one of the tile's SKUs. A resource no tile shows as content is open.
        /// </summary>
        private bool MayOpen(XElement model, string resourceID, User user)
        {
            var contentIDs = model.Element("contentList")?.Elements("content")
                .Where(c => (string)c.Element("blobResourceID") == resourceID)
                .Select(c => (string)c.Element("contentID")).ToList();
            var tiles = model.Element("tileList")?.Elements("tile")
                .Where(t => contentIDs.Contains((string)t.Element("linkedResponsiveContentID"))).ToList();
            if (tiles == null || tiles.Count == 0)
                return true;
            var granted = user == null ? null : Users.Entitlements(user);
            return tiles.Any(tile =>
            {
                switch ((int)tile.Element("accessType"))
                {
                    case 2:
                    case 6:
                        return user != null;
                    case 3:
                    case 7:
                        var skus = model.Element("productTileList")?.Elements("productTile")
                            .Where(p => (string)p.Element("tileID") == (string)tile.Element("tileID"))
                            .Select(p => (string)p.Element("sku"));
                        return user != null && skus != null && skus.Any(granted.Contains);
                    default:
                        return true;
                }
            });
        }

        private byte[] Zip(string app, string uuid)
        {
            string folder = Path.Combine(DataFolder, "apps", app, "resources", uuid ?? "");
            if (uuid == null || !SafeName.IsMatch(uuid) || !Directory.Exists(folder))
                return null;
            using (var stream = new MemoryStream())
            {
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        var entry = zip.CreateEntry(Path.GetRelativePath(folder, file).Replace('\\', '/'));
                        entry.LastWriteTime = ZipTime;
                        using (var output = entry.Open())
                        using (var input = File.OpenRead(file))
                            input.CopyTo(output);
                    }
                }
                return stream.ToArray();
            }
        }

        private string AppFile(string app) => Path.Combine(DataFolder, "apps", app, "app.xml");

        private static bool After(string date, string since) => string.CompareOrdinal(date ?? "", since) > 0;
    }
}
