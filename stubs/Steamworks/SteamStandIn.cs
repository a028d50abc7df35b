// Stand-in for the Steam client's storage: the control hook for the start and tests (root folder, workshop items kept on disk, subscribing).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Steamworks
{
    public static partial class SteamStandIn
    {
        public class Item
        {
            public ulong id;
            public uint owner;
            public string title;
            public bool subscribed;
            public string preview;
            public int visibility;
        }

        public const uint AppId = 480;
        public const uint AccountId = 1001;
        public const uint OtherAccountId = 2002;

        private static string s_root;

        public static string Root
        {
            get => s_root ?? Path.Combine(Application.persistentDataPath, "steam-standin");
            set => s_root = value;
        }

        public static string InstallFolder(ulong id)
        {
            return Path.Combine(Root, "workshop", id.ToString());
        }

        public static List<Item> LoadItems()
        {
            var path = Path.Combine(Root, "workshop.json");
            return File.Exists(path) ? JsonConvert.DeserializeObject<List<Item>>(File.ReadAllText(path)) : new List<Item>();
        }

        public static void SaveItems(List<Item> items)
        {
            Directory.CreateDirectory(Root);
            File.WriteAllText(Path.Combine(Root, "workshop.json"), JsonConvert.SerializeObject(items, Formatting.Indented));
        }

        public static Item AddItem(List<Item> items, uint owner, string title)
        {
            // Steam assigns workshop ids on its servers; here each new id is one past the highest
            // stored, and an empty list starts at 3000000001.
            var item = new Item { id = items.Count == 0 ? 3000000001UL : items.Max(i => i.id) + 1, owner = owner, title = title };
            items.Add(item);
            return item;
        }

        // A pack someone else published, which the player subscribed to and Steam installed; seen at the next workshop Init.
        public static ulong Subscribe(string folderToCopy, string title)
        {
            var items = LoadItems();
            var item = AddItem(items, OtherAccountId, title);
            item.subscribed = true;
            CopyFolder(folderToCopy, InstallFolder(item.id));
            SaveItems(items);
            if (SteamAPI.IsInitialized)
            {
                SteamAPI.QueueCallback(new DownloadItemResult_t { m_nPublishedFileId = new PublishedFileId_t(item.id) });
            }
            return item.id;
        }

        public static void CopyFolder(string from, string to)
        {
            if (Directory.Exists(to))
            {
                Directory.Delete(to, true);
            }

            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }

            Directory.CreateDirectory(to);
        }

        public static ulong FolderSize(string folder)
        {
            return (ulong)Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length);
        }
    }
}
