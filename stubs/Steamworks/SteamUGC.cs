// Stand-in for Steamworks.NET: SteamUGC, the workshop (items kept in the stand-in's folder: subscriptions, install info, create, update, submit with progress, queries, download).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Steamworks
{
    public static class SteamUGC
    {
        private class Update
        {
            public ulong id;
            public string title;
            public string content;
            public string preview;
            public int? visibility;
            public ulong processed;
            public ulong total;
            public bool submitted;
        }

        private const int ResultsPerPage = 50;

        private static readonly Dictionary<ulong, Update> s_updates = new Dictionary<ulong, Update>();
        private static readonly Dictionary<ulong, List<SteamUGCDetails_t>> s_queries = new Dictionary<ulong, List<SteamUGCDetails_t>>();
        private static ulong s_nextHandle = 1;

        public static uint GetNumSubscribedItems()
        {
            return (uint)SteamStandIn.LoadItems().Count(i => i.subscribed);
        }

        public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
        {
            var ids = SteamStandIn.LoadItems().Where(i => i.subscribed).Take((int)cMaxEntries).ToList();
            for (int i = 0; i < ids.Count; i++)
            {
                pvecPublishedFileID[i] = new PublishedFileId_t(ids[i].id);
            }

            return (uint)ids.Count;
        }

        public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
        {
            pchFolder = SteamStandIn.InstallFolder(nPublishedFileID.m_PublishedFileId);
            punSizeOnDisk = 0;
            punTimeStamp = 0;
            if (!Directory.Exists(pchFolder))
            {
                pchFolder = null;
                return false;
            }

            punSizeOnDisk = SteamStandIn.FolderSize(pchFolder);
            punTimeStamp = (uint)new DateTimeOffset(Directory.GetLastWriteTimeUtc(pchFolder)).ToUnixTimeSeconds();
            return true;
        }

        /// <summary>
        /// bHighPriority is ignored and the result is queued at once with nothing transferred,
        /// unlike Steam, which fetches the item before DownloadItemResult_t arrives.
        /// </summary>
        public static bool DownloadItem(PublishedFileId_t nPublishedFileID, bool bHighPriority)
        {
            if (SteamStandIn.LoadItems().All(i => i.id != nPublishedFileID.m_PublishedFileId))
            {
                return false;
            }

            SteamAPI.QueueCallback(new DownloadItemResult_t { m_nPublishedFileId = nPublishedFileID });
            return true;
        }

        public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
        {
            var items = SteamStandIn.LoadItems();
            var item = SteamStandIn.AddItem(items, SteamStandIn.AccountId, "");
            SteamStandIn.SaveItems(items);
            // The app id and file type are ignored, the result is always OK, and the
            // legal-agreement flag is never set, whereas Steam can report a failure or require the
            // user to accept the workshop agreement.
            var result = new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(item.id) };
            return SteamAPI.QueueCallResult(() => result);
        }

        public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
        {
            var handle = s_nextHandle++;
            s_updates[handle] = new Update { id = nPublishedFileID.m_PublishedFileId };
            return new UGCUpdateHandle_t(handle);
        }

        public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle)
        {
            return Change(handle, u => u.title = pchTitle);
        }

        public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder)
        {
            return Change(handle, u => u.content = pszContentFolder);
        }

        public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility)
        {
            return Change(handle, u => u.visibility = (int)eVisibility);
        }

        public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile)
        {
            return Change(handle, u => u.preview = pszPreviewFile);
        }

        // The content is "uploaded" an eighth per RunCallbacks, then copied into the item's install folder.
        public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
        {
            var update = s_updates[handle.m_UGCUpdateHandle];
            update.submitted = true;
            var contentFound = update.content == null || Directory.Exists(update.content);
            update.total = contentFound && update.content != null ? Math.Max(1, SteamStandIn.FolderSize(update.content)) : 1;
            return SteamAPI.QueueCallResult(() =>
            {
                update.processed = Math.Min(update.total, update.processed + update.total / 8 + 1);
                if (update.processed < update.total)
                {
                    return null;
                }

                s_updates.Remove(handle.m_UGCUpdateHandle);
                var result = new SubmitItemUpdateResult_t { m_nPublishedFileId = new PublishedFileId_t(update.id), m_eResult = EResult.k_EResultFileNotFound };
                var items = SteamStandIn.LoadItems();
                var item = items.FirstOrDefault(i => i.id == update.id);
                if (item == null || !contentFound)
                {
                    return result;
                }

                item.title = update.title ?? item.title;
                item.preview = update.preview ?? item.preview;
                item.visibility = update.visibility ?? item.visibility;
                if (update.content != null)
                {
                    SteamStandIn.CopyFolder(update.content, SteamStandIn.InstallFolder(item.id));
                }

                SteamStandIn.SaveItems(items);
                result.m_eResult = EResult.k_EResultOK;
                return result;
            });
        }

        /// <summary>
        /// Only UploadingContent is reported while a submit runs; Steam also passes through
        /// preparing, preview-upload and committing statuses.
        /// </summary>
        public static EItemUpdateStatus GetItemUpdateProgress(UGCUpdateHandle_t handle, out ulong punBytesProcessed, out ulong punBytesTotal)
        {
            punBytesProcessed = 0;
            punBytesTotal = 0;
            if (!s_updates.TryGetValue(handle.m_UGCUpdateHandle, out var update) || !update.submitted)
            {
                return EItemUpdateStatus.k_EItemUpdateStatusInvalid;
            }

            punBytesProcessed = update.processed;
            punBytesTotal = update.total;
            return EItemUpdateStatus.k_EItemUpdateStatusUploadingContent;
        }

        public static UGCQueryHandle_t CreateQueryUserUGCRequest(AccountID_t unAccountID, EUserUGCList eListType, EUGCMatchingUGCType eMatchingUGCType, EUserUGCListSortOrder eSortOrder, AppId_t nCreatorAppID, AppId_t nConsumerAppID, uint unPage)
        {
            // List type, matching type, sort order and app ids are ignored here: the account's
            // items always come back by title, ignoring case, 50 per page from page 1, whereas
            // Steam honors those arguments.
            var items = SteamStandIn.LoadItems()
                .Where(i => i.owner == unAccountID.m_AccountID)
                .OrderBy(i => i.title, StringComparer.OrdinalIgnoreCase)
                .Skip((int)(unPage - 1) * ResultsPerPage)
                .Take(ResultsPerPage);
            return NewQuery(items);
        }

        public static UGCQueryHandle_t CreateQueryUGCDetailsRequest(PublishedFileId_t[] pvecPublishedFileID, uint unNumPublishedFileIDs)
        {
            var items = SteamStandIn.LoadItems();
            var ids = pvecPublishedFileID.Take((int)unNumPublishedFileIDs);
            return NewQuery(ids.Select(id => items.FirstOrDefault(i => i.id == id.m_PublishedFileId)).Where(i => i != null));
        }

        public static SteamAPICall_t SendQueryUGCRequest(UGCQueryHandle_t handle)
        {
            var found = s_queries.TryGetValue(handle.m_UGCQueryHandle, out var details);
            var result = new SteamUGCQueryCompleted_t
            {
                m_handle = handle,
                m_eResult = found ? EResult.k_EResultOK : EResult.k_EResultFail,
                m_unNumResultsReturned = found ? (uint)details.Count : 0
            };
            return SteamAPI.QueueCallResult(() => result);
        }

        /// <summary>
        /// Results are fixed when the query is created and can be read even before
        /// SendQueryUGCRequest completes; Steam fills them only once the query has completed.
        /// </summary>
        public static bool GetQueryUGCResult(UGCQueryHandle_t handle, uint index, out SteamUGCDetails_t pDetails)
        {
            pDetails = default;
            if (!s_queries.TryGetValue(handle.m_UGCQueryHandle, out var details) || index >= details.Count)
            {
                return false;
            }

            pDetails = details[(int)index];
            return true;
        }

        public static bool ReleaseQueryUGCRequest(UGCQueryHandle_t handle)
        {
            return s_queries.Remove(handle.m_UGCQueryHandle);
        }

        private static UGCQueryHandle_t NewQuery(IEnumerable<SteamStandIn.Item> items)
        {
            var handle = s_nextHandle++;
            s_queries[handle] = items.Select(i => new SteamUGCDetails_t
            {
                m_nPublishedFileId = new PublishedFileId_t(i.id),
                m_rgchTitle = i.title
            }).ToList();
            return new UGCQueryHandle_t(handle);
        }

        private static bool Change(UGCUpdateHandle_t handle, Action<Update> change)
        {
            if (!s_updates.TryGetValue(handle.m_UGCUpdateHandle, out var update))
            {
                return false;
            }

            change(update);
            return true;
        }
    }
}
