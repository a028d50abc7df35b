using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Steamworks;
using UnityEngine;

public class SteamWorkshopManager : MonoBehaviour
{
    //==========================================
    // Constants and Backing Fields
    //==========================================
    
    #region Constants / Backing Fields
    
    private static SteamWorkshopManager s_instance;

    /// <summary>
    /// Each CallResult pairs one asynchronous Steam call with its handler. Calling Set on it again
    /// binds it to the newest call.
    /// </summary>
    private CallResult<CreateItemResult_t> _onCreateItemCallback;
    private CallResult<SubmitItemUpdateResult_t> _onSubmitItemCreateCallback;
    private CallResult<SubmitItemUpdateResult_t> _onSubmitItemUpdateCallback;
    private CallResult<SteamUGCQueryCompleted_t> _getUserCreatedItemsQueryCompletedCallback;
    private CallResult<SteamUGCQueryCompleted_t> _getInstalledItemQueryCallback;

    /// <summary>
    /// Non-null only while a submitted update is in flight. UpdateUploadProgress polls this handle,
    /// and the submit handlers clear it.
    /// </summary>
    private UGCUpdateHandle_t? _ugcUpdateHandle;
    /// <summary>
    /// Remembers which page of the user's published items was last requested, so the result handler
    /// can ask for the next page.
    /// </summary>
    private uint _getUserItemsPage;
    
    private string _newItemTitle;
    private string _newItemPath;
    private ISteamworkshopItemUpdate _itemUploadUpdate;
    
    /// <summary>
    /// Maps a workshop id string to its install folder; only ids with a folder can resolve clip
    /// paths.
    /// </summary>
    private Dictionary<string, string> _workshopItemFolderMap = new Dictionary<string, string>();
    private HashSet<string> _workshopVideos = new HashSet<string>();
    /// <summary>
    /// Maps a workshop id to its clip codes, with no duplicates in each list, and is used to enable
    /// or disable whole packs.
    /// </summary>
    private Dictionary<string, List<string>> _workshopVideoLookup = new Dictionary<string, List<string>>();
    private HashSet<string> _clipsWithWorkshopThumbnails = new HashSet<string>();

    private List<SteamUGCDetails_t> _installedWorkshopItems = new List<SteamUGCDetails_t>();
    private Dictionary<string, SteamUGCDetails_t> _workshopItemLookup = new Dictionary<string, SteamUGCDetails_t>();
    
    private List<CreatedWorkshopItem> _createdWorkshopItems = new List<CreatedWorkshopItem>();

    public struct CreatedWorkshopItem
    {
        public PublishedFileId_t fileId;
        public string title;
    }
    
    /// <summary>
    /// Keeps each created item's title by file id, so the submit result can pick the title even
    /// after _newItemTitle has changed.
    /// </summary>
    private Dictionary<string, string> _newItemTitleLookup = new Dictionary<string, string>();

    #endregion Constants / Backing Fields
    
    //==========================================
    // Public API
    //==========================================
    
    #region Public API

    /// <summary>
    /// Gets or creates the Steam Workshop Manager instance.
    /// If the manager doesn't exist in the scene, it will be created first.
    /// </summary>
    public static SteamWorkshopManager Instance
    {
        get
        {
            if (s_instance == null)
            {
                // AddComponent runs Awake right away, which stores s_instance, so later reads
                // return this same object.
                return new GameObject("SteamWorkshopManager").AddComponent<SteamWorkshopManager>();
            }

            return s_instance;
        }
    }

    #endregion Public API

    //==========================================
    // Events / Overrides
    //==========================================

    #region Events / Overrides

    /// <summary>
    /// Unity's Awake - cache references, initialize variables, etc.
    /// </summary>
    private void Awake()
    {
        // A second manager, for example from a reloaded scene, destroys itself so that only the
        // first one survives.
        if(s_instance != null && s_instance != this) {
            Destroy(gameObject);
            return;
        }
        
        s_instance = this;
        DontDestroyOnLoad(gameObject);
    }
    
    /// <summary>
    /// Called by SteamManager.cs only once Steam API has successfully initialized
    /// </summary>
    public void Init()
    {
        // Without an initialized Steam API, no callbacks are registered and no queries are sent.
        if (!SteamManager.Initialized)
            return;
        
        // Always listen on this
        Callback<DownloadItemResult_t>.Create(OnDownloadItemResult);
        
        // Local calls
        _onCreateItemCallback = CallResult<CreateItemResult_t>.Create(OnItemCreateResult);
        _onSubmitItemCreateCallback = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemCreateResult);
        _onSubmitItemUpdateCallback = CallResult<SubmitItemUpdateResult_t>.Create(OnSubmitItemUpdateResult);
        _getUserCreatedItemsQueryCompletedCallback = CallResult<SteamUGCQueryCompleted_t>.Create(OnGetUserCreatedItemsResult);
        _getInstalledItemQueryCallback = CallResult<SteamUGCQueryCompleted_t>.Create(OnGetInstalledItemsResult);
        

        // The Steam queries begin only after the short wait in WaitAndInit.
        StartCoroutine(WaitAndInit());
    }


    /// <summary>
    /// Unity's Update - per-frame calls
    /// </summary>
    private void Update()
    {        
        // Steam callback check-in
        SteamAPI.RunCallbacks();
        
        // Runs after RunCallbacks, so a submit result handled this frame has already cleared the
        // handle and no progress is reported for it.
        UpdateUploadProgress();
    }
    
    private void UpdateUploadProgress()
    {
        if (!_ugcUpdateHandle.HasValue || _itemUploadUpdate == null)
            return;

        ulong bytesProcessed, bytesTotal;
        SteamUGC.GetItemUpdateProgress(_ugcUpdateHandle.Value, out bytesProcessed, out bytesTotal);

        // A zero total means Steam has not yet reported a size, and skipping it avoids dividing by
        // zero.
        if (bytesTotal == 0)
            return;

        try
        {
            // Rounds the ratio to a whole percent; 512 of 2048 bytes processed gives 25.
            int percentProcessed = Convert.ToInt32((double)bytesProcessed / (double)bytesTotal * 100.0);
            // Any exception from the conversion or from the listener is swallowed, so per-frame
            // polling keeps running.
            _itemUploadUpdate.UploadProcessing(percentProcessed);
        }
        catch (Exception)
        {
        }
    }

    public List<string> GetEnabledVideoClips(List<string> mainClips)
    {
        var list = new List<string>();

        var disabledPacks = SaveDataManager.Instance.GetGameSettings().disabledClipPacks;

        // Only items whose details have arrived are listed here, so a pack whose details query has
        // not returned contributes no clips yet.
        for (int i = 0; i < _installedWorkshopItems.Count; i++)
        {
            var info = _installedWorkshopItems[i];

            string id = info.m_nPublishedFileId.ToString();

            if (disabledPacks.Contains(id))
                continue;
            
            if(!_workshopVideoLookup.ContainsKey(id))
                continue;
            
            list.AddRange(_workshopVideoLookup[id]);
        }

        // The built-in clips are added unless "default" is disabled, and also whenever no workshop
        // clip is enabled. With every pack and "default" disabled, the result is still mainClips.
        if (list.Count == 0 || !disabledPacks.Contains("default"))
            list.AddRange(mainClips);

        return list;
    }

    public HashSet<string> GetWorkshopVideoClips()
    {
        return _workshopVideos;
    }

    /// <summary>
    /// Parses a clip code; "workshop:12345:intro.mp4" splits into the id "12345" and the file
    /// "intro.mp4". A file name containing ':' produces more than three parts and yields nulls. The
    /// title is null until the item's details have been loaded.
    /// </summary>
    private (string path, string fileName, string title) GetPathAndFileNameForClip(string clip)
    {
        if (!_workshopVideos.Contains(clip))
            return (null, null, null);
    
        if (!clip.StartsWith("workshop:"))
            return (null, null, null);
        
        var split = clip.Split(':');
        if (split.Length != 3)
            return (null, null, null);
        
        var wsId = split[1];

        var wsFileName = split[2];
        
        if (!_workshopItemFolderMap.ContainsKey(wsId))
            return (null, null, null);

        string title = null;
        if (_workshopItemLookup.ContainsKey(wsId))
            title = _workshopItemLookup[wsId].m_rgchTitle;

        return (_workshopItemFolderMap[wsId], wsFileName, title);
    }

    public string GetVideoClipPackName(string clip)
    {
        return GetPathAndFileNameForClip(clip).title;
    }
    
    public string GetVideoClipFullPath(string clip)
    {
        var (path, fileName, _) = GetPathAndFileNameForClip(clip);

        if (path == null)
            return null;
        
        // Gives <folder>/VideoClips/intro.mp4 for the example code, using the platform's
        // separator.
        return $"{path}{Path.DirectorySeparatorChar}VideoClips{Path.DirectorySeparatorChar}{fileName}";
    }

    public string GetSrtFullPath(string clip)
    {
        var (path, fileName, _) = GetPathAndFileNameForClip(clip);

        if (path == null)
            return null;
        
        // Each subtitle shares its clip's base name, so intro.mp4 maps to Subtitles/intro.srt.
        return $"{path}{Path.DirectorySeparatorChar}Subtitles{Path.DirectorySeparatorChar}{fileName.Replace(".mp4", ".srt")}";
    }
    
    public string GetThumbnailFullPath(string clip)
    {
        var (path, fileName, _) = GetPathAndFileNameForClip(clip);

        if (path == null)
            return null;
        
        // Maps intro.mp4 to Thumbnails/intro.jpg, but the file is only known to exist when
        // ClipHasThumbnail is true.
        return $"{path}{Path.DirectorySeparatorChar}Thumbnails{Path.DirectorySeparatorChar}{fileName.Replace(".mp4", ".jpg")}";
    }

    public bool ClipHasThumbnail(string clip)
    {
        return _clipsWithWorkshopThumbnails.Contains(clip);
    }

    #endregion Events / Overrides
    
    //==========================================
    // Private Methods
    //==========================================

    #region Misc
    
    private IEnumerator WaitAndInit()
    {
        // Yields whatever Yielders.Get returns for 0.2 seconds before the queries are issued.
        yield return Yielders.Get(0.2f);

        LocateSubscribedItems();
        LoadItemsCreatedByUser();
    }
    
    /// <summary>
    /// Pages start at 1, and OnGetUserCreatedItemsResult calls this again with the next page until
    /// a page comes back empty.
    /// </summary>
    private void LoadItemsCreatedByUser(uint page = 1)
    {
        _getUserItemsPage = page;
        var handle = SteamUGC.CreateQueryUserUGCRequest(SteamUser.GetSteamID().GetAccountID(), EUserUGCList.k_EUserUGCList_Published, EUGCMatchingUGCType.k_EUGCMatchingUGCType_Items, EUserUGCListSortOrder.k_EUserUGCListSortOrder_TitleAsc, SteamUtils.GetAppID(), SteamUtils.GetAppID(), page);
        var apiCall = SteamUGC.SendQueryUGCRequest(handle);
        _getUserCreatedItemsQueryCompletedCallback.Set(apiCall);
    }
    
    private void LocateSubscribedItems()
    {
        var count = SteamUGC.GetNumSubscribedItems();

        // With no subscriptions, the details query is skipped as well.
        if (count == 0)
            return;
        
        var fileIds = new PublishedFileId_t[count];
        SteamUGC.GetSubscribedItems(fileIds, count);
        
        foreach (var fileId in fileIds)
        {
            LoadWorkshopItemVideos(fileId);
        }
        
        // Get workshop package details for UI
        GetSubscribedItemInformation(fileIds);
    }

    private void GetSubscribedItemInformation(PublishedFileId_t[] fileIds)
    {
        var handle = SteamUGC.CreateQueryUGCDetailsRequest(fileIds, (uint)fileIds.Length);
        var apiCall = SteamUGC.SendQueryUGCRequest(handle);
        _getInstalledItemQueryCallback.Set(apiCall);
    }

    /// <summary>
    /// Items with no install folder are queued for download when downloadIfNotLoaded is true; the
    /// download callback then calls back in with it false so it does not request again. The folder
    /// name buffer is capped at 1024 characters.
    /// </summary>
    private void LoadWorkshopItemVideos(PublishedFileId_t fileId, bool downloadIfNotLoaded = true)
    {
        SteamUGC.GetItemInstallInfo(fileId, out var sizeOnDisk, out var folder, 1024, out var timestamp);
        
        if (folder == null)
        {
            if (downloadIfNotLoaded)
                SteamUGC.DownloadItem(fileId, true);
            
            return;
        }

        _workshopItemFolderMap[fileId.m_PublishedFileId.ToString()] = folder;
        
        // Here we should find all files in the path with .mp4 extension and add them to the list of valid clips
        // We should also find the .srt files and make sure they have a matching .mp4 before adding them
        var mp4s = Utils.GetClipsFromFolder(folder, "VideoClips");
        var srts = Utils.GetSrtsFromFolder(folder, "Subtitles");
        var thumbs = Utils.GetJpgsFromFolder(folder, "Thumbnails");

        // A clip is accepted only when a subtitle with the same base name exists, so intro.mp4
        // needs Subtitles/intro.srt. A thumbnail is optional.
        foreach (var mp4 in mp4s)
        {
            if(!srts.Contains(mp4.Replace(".mp4", ".srt")))
                continue;

            var workshopId = fileId.m_PublishedFileId.ToString();
            
            var code = $"workshop:{workshopId}:{mp4}";
            
            // The HashSet and the per-id Contains check make a rescan of the same folder after a
            // download add nothing twice.
            _workshopVideos.Add(code);

            if (!_workshopVideoLookup.ContainsKey(workshopId))
                _workshopVideoLookup.Add(workshopId, new List<string>());
            
            if (!_workshopVideoLookup[workshopId].Contains(code))
                _workshopVideoLookup[workshopId].Add(code);

            if (thumbs.Contains(mp4.Replace(".mp4", ".jpg")))
            {
                _clipsWithWorkshopThumbnails.Add(code);
            }
        }
    }
    #endregion Misc
    
    #region Upload and Update
    
    /// <summary>
    /// Title, path and listener are stored in fields because the create result carries only the new
    /// file id. A second upload started before the first completes replaces these values.
    /// </summary>
    public void UploadNewItem(string title, string path, ISteamworkshopItemUpdate itemUploadUpdate)
    {
        _newItemTitle = title;
        _newItemPath = path;
        _itemUploadUpdate = itemUploadUpdate;
        
        var itemCall = SteamUGC.CreateItem(SteamUtils.GetAppID(), EWorkshopFileType.k_EWorkshopFileTypeCommunity);
        
        _onCreateItemCallback.Set(itemCall);
    }

    private void OnItemCreateResult(CreateItemResult_t result, bool bIOFailure)
    {
        if (result.m_eResult != EResult.k_EResultOK)
        {
            Debug.Log($"Steam Error Creating Workshop Item: {result.m_eResult}");
            _itemUploadUpdate.UploadFailure();
            return;
        }

        // The item is still updated and submitted after the agreement page is opened.
        if (result.m_bUserNeedsToAcceptWorkshopLegalAgreement)
        {
            Application.OpenURL("https://steamcommunity.com/sharedfiles/workshoplegalagreement");
        }
        
        _newItemTitleLookup[result.m_nPublishedFileId.ToString()] = _newItemTitle;
        
        var updateHandle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), result.m_nPublishedFileId);
        SteamUGC.SetItemTitle(updateHandle, _newItemTitle);
        SteamUGC.SetItemContent(updateHandle, _newItemPath);
        SteamUGC.SetItemVisibility(updateHandle, ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPublic);

       CheckAddThumbnail(updateHandle, _newItemPath, true);
        
        // Submitted with an empty change note.
        var submitCall = SteamUGC.SubmitItemUpdate(updateHandle, "");
        _onSubmitItemCreateCallback.Set(submitCall);

        // Storing the handle starts per-frame progress reporting in UpdateUploadProgress.
        _ugcUpdateHandle = updateHandle;
    }

    public void UpdateExistingItem(PublishedFileId_t fileId, string contentPath, ISteamworkshopItemUpdate itemUploadUpdate)
    {
        _itemUploadUpdate = itemUploadUpdate;
        
        var updateHandle = SteamUGC.StartItemUpdate(SteamUtils.GetAppID(), fileId);
        SteamUGC.SetItemContent(updateHandle, contentPath);
        
        CheckAddThumbnail(updateHandle, contentPath, false);
        
        var submitCall = SteamUGC.SubmitItemUpdate(updateHandle, "");
        _onSubmitItemUpdateCallback.Set(submitCall);

        _ugcUpdateHandle = updateHandle;
    }

    private void CheckAddThumbnail(UGCUpdateHandle_t ugcUpdate, string contentPath, bool addDefaultImage)
    {
        // Looks for preview.jpg and then preview.jpeg in the content folder.
        var path = $"{contentPath}{Path.DirectorySeparatorChar}preview.jpg";

        if (!System.IO.File.Exists(path))
            path = $"{contentPath}{Path.DirectorySeparatorChar}preview.jpeg";

        if (System.IO.File.Exists(path))
        {
            SteamUGC.SetItemPreview(ugcUpdate, path);
        }
        else
        {
            // New items fall back to the preview.jpg bundled under StreamingAssets/Workshop, while
            // updates with no preview file leave the item's preview unchanged.
            if (addDefaultImage)
            {
                path = $"{Application.streamingAssetsPath}{Path.DirectorySeparatorChar}Workshop{Path.DirectorySeparatorChar}preview.jpg";

                SteamUGC.SetItemPreview(ugcUpdate, path);
            }
        }
    }

    private void OnSubmitItemCreateResult(SubmitItemUpdateResult_t result, bool bIOFailure)
    {
        // Cleared before the result is checked, so progress polling stops on both success and
        // failure.
        _ugcUpdateHandle = null;
        
        if (result.m_eResult != EResult.k_EResultOK)
        {
            Debug.Log($"Steam Error Uploading New Workshop Item: {result.m_eResult}");
            _itemUploadUpdate.UploadFailure();
            return;
        }

        var title = _newItemTitle;
        if (_newItemTitleLookup.ContainsKey(result.m_nPublishedFileId.ToString()))
        {
            title = _newItemTitleLookup[result.m_nPublishedFileId.ToString()];
        }
        
        // Adds the new item to the created list at once, so it is listed without re-querying the
        // user's items.
        _createdWorkshopItems.Add(new CreatedWorkshopItem()
        {
            fileId = result.m_nPublishedFileId,
            title = title
        });

        _itemUploadUpdate.UploadSuccessful(result.m_nPublishedFileId.ToString());
    }
    
    private void OnSubmitItemUpdateResult(SubmitItemUpdateResult_t result, bool bIOFailure)
    {
        _ugcUpdateHandle = null;
        
        if (result.m_eResult != EResult.k_EResultOK)
        {
            Debug.Log($"Steam Error Updating Workshop Item: {result.m_eResult}");
            _itemUploadUpdate.UploadFailure();
            return;
        }
        
        _itemUploadUpdate.UploadSuccessful(result.m_nPublishedFileId.ToString());
    }

    private void OnGetInstalledItemsResult(SteamUGCQueryCompleted_t result, bool bIOFailure)
    {
        if (result.m_eResult != EResult.k_EResultOK)
        {
            Debug.Log($"Steam Error Getting Installed Workshop Items: {result.m_eResult}");
            return;
        }

        for (uint i = 0; i < result.m_unNumResultsReturned; i++)
        {
            SteamUGCDetails_t details;
            SteamUGC.GetQueryUGCResult(result.m_handle, i, out details);

            // Entries with a blank title are skipped and never become installed items.
            if (string.IsNullOrWhiteSpace(details.m_rgchTitle))
                continue;
            
            // Removes any earlier entry with the same id before adding, because download callbacks
            // query the same item again.
            _installedWorkshopItems.RemoveAll(x => x.m_nPublishedFileId.m_PublishedFileId == details.m_nPublishedFileId.m_PublishedFileId);
            _installedWorkshopItems.Add(details);

            _workshopItemLookup[details.m_nPublishedFileId.ToString()] = details;
        }

        // Releases the query handle once every result has been read.
        SteamUGC.ReleaseQueryUGCRequest(result.m_handle);
    }
    
    private void OnGetUserCreatedItemsResult(SteamUGCQueryCompleted_t result, bool bIOFailure)
    {
        if (result.m_eResult != EResult.k_EResultOK)
        {
            Debug.Log($"Steam Error Getting User Created Workshop Items: {result.m_eResult}");
            return;
        }

        for (uint i = 0; i < result.m_unNumResultsReturned; i++)
        {
            SteamUGCDetails_t details;
            SteamUGC.GetQueryUGCResult(result.m_handle, i, out details);

            _createdWorkshopItems.Add(new CreatedWorkshopItem()
            {
                fileId = details.m_nPublishedFileId,
                title = details.m_rgchTitle
            });
        }

        SteamUGC.ReleaseQueryUGCRequest(result.m_handle);
        
        // Keeps paging while pages return results, so the whole list is loaded in title order one
        // page at a time.
        if(result.m_unNumResultsReturned > 0)
            LoadItemsCreatedByUser(_getUserItemsPage + 1);
    }

    private void OnDownloadItemResult(DownloadItemResult_t pCallback)
    {
        // Passes false because this item has just finished downloading, and another download
        // request is not wanted.
        LoadWorkshopItemVideos(pCallback.m_nPublishedFileId, false);
        
        // Queries this one item's details so that it appears in the installed list and its title
        // becomes available.
        GetSubscribedItemInformation(new []{pCallback.m_nPublishedFileId});
    }
    
    #endregion Upload and Update

    #region Access

    public List<SteamUGCDetails_t> GetInstalledWorkshipItems()
    {
        // Returns the live list rather than a copy, so later query results show up in it and edits
        // by the caller affect the manager.
        return _installedWorkshopItems;
    }
    
    public List<CreatedWorkshopItem> GetCreatedWorkshopItems()
    {
        return _createdWorkshopItems;
    }

    #endregion Access
}
