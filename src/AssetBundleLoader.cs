/*
 * Loads Unity asset bundles by type and id for a singleton subclass, keeping loaded bundles in
 * memory and a versioned copy on disk. GetBundle queues a request, or adds the callback to a
 * queued request for the same type and id, and starts a single coroutine that drains the queue in
 * order. Each request is served from memory, from the cached file when its stored version matches,
 * or from baseUrl. New downloads are written to disk, their version is saved in AyPrefs, and the
 * waiting callbacks are fired. Subclasses must register each type with AddType before requesting
 * it.
 */
using UnityEngine;
using System.IO;
using System.Collections.Generic;

/// <summary>
/// TSubClass is the concrete loader itself, so the singleton instance has the subclass type.
/// </summary>
public abstract class AssetBundleLoader<TBundleType, TSubClass> : AySingleton<TSubClass> where TBundleType : struct where TSubClass : AssetBundleLoader<TBundleType, TSubClass>
{
    /// <summary>
    /// Receives a null bundle when loading fails.
    /// </summary>
    public delegate void Callback(AssetBundle bundle, TBundleType type, string id);

    /// <summary>
    /// Prefixed directly to the type uri with no separator added, so it must end in one.
    /// </summary>
    private string baseUrl;
    private string rootFolderName=null;
    /// <summary>
    /// True while the worker coroutine runs; GetBundle checks it so only one worker runs at a time.
    /// </summary>
    private bool processing;

    /// <summary>
    /// The uri names the download path segment, the cache subfolder and part of the version key;
    /// dbKey selects the DataStorage table that CalculateVersion reads.
    /// </summary>
    protected struct TypeInfo
    {
        public string uri;
        public string dbKey;
    }
    protected Dictionary<TBundleType, TypeInfo> types = new Dictionary<TBundleType, TypeInfo>();

    private class StoredBundle
    {
        public string id;
        public TBundleType type;
        public AssetBundle bundle;
    }
    private List<StoredBundle> storedBundles = new List<StoredBundle>();

    /// <summary>
    /// One queued load, shared by every caller that asks for the same type and id while it waits.
    /// </summary>
    private class ABRequest
    {
        public string id;
        public TBundleType type;
        public bool forceDownload;
        public int version;
        public List<Callback> callbacks = new List<Callback>();
    }
    private List<ABRequest> pendingRequests = new List<ABRequest>();

    public AssetBundleLoader(string baseUrl_, string rootFolderName_)
    {
        baseUrl = baseUrl_;
        rootFolderName = rootFolderName_;
    }

    /// <summary>
    /// Clears pending callbacks, then unloads every stored bundle together with the assets loaded
    /// from it.
    /// </summary>
    void OnApplicationQuit()
    {
        CancelAll();
        UnloadAll();
    }

    #region public

    /// <summary>
    /// An unknown type is logged and dropped without calling the callback. A matching queued
    /// request absorbs the callback, and its forceDownload becomes true if either caller asked for
    /// it; its version stays as first computed.
    /// </summary>
    public void GetBundle(TBundleType type_, string bundleid, Callback callback, bool forceDownload=false)
    {
        if (!types.ContainsKey(type_))
        {
            AyLog.LogError("[ABL] type \"" + type_.ToString() + "\" is unrecognised. ignoring download request");
            return;
        }

        AyLog.Log("someone grabbing: " + type_.ToString() + "-" + bundleid);

        foreach (var req in pendingRequests)
        {
            if (req.id == bundleid && req.type.Equals(type_))
            {
                req.forceDownload = req.forceDownload || forceDownload;
                req.callbacks.Add(callback);
                return;
            }
        }

        int version = CalculateVersion(type_, bundleid);
        var request = new ABRequest() { id = bundleid, type = type_, version = version, forceDownload = forceDownload };
        request.callbacks.Add(callback);
        pendingRequests.Add(request);

        // A worker that is already running will reach this request, since it loops until the queue
        // is empty.
        if (!processing)
        {
            StartCoroutine(_processDownloads());
        }
    }
    /// <summary>
    /// Searches only the queue, so it cannot reach the request the worker currently holds. A
    /// request left with no callbacks stays queued, and the worker later dequeues it without
    /// calling anyone.
    /// </summary>
    public void CancelDownload(TBundleType type, string id, Callback callback)
    {
        foreach (var request in pendingRequests)
        {
            if (request.type.Equals(type) && request.id == id)
            {
                if (request.callbacks.Contains(callback))
                {
                    request.callbacks.Remove(callback);
                }
                else
                {
                    AyLog.LogWarning("no pending download exists with that callback");
                }
                break;
            }
        }
    }
    /// <summary>
    /// Unity's destroy flag also unloads assets already loaded from the bundle. GC.Collect runs
    /// even when no bundle matched.
    /// </summary>
    public void UnloadBundle(TBundleType type, string id, bool destroy = false)
    {
        var index  = _getStoredBundleIndex(type, id);
        if (index != -1)
        {
            storedBundles[index].bundle.Unload(destroy);
            storedBundles.RemoveAt(index);
        }
        else
        {
            AyLog.LogWarning("Could not find the bundle (to unload): " + type.ToString() + " - " + id);
        }
        System.GC.Collect();
    }
    /// <summary>
    /// Requests stay queued with empty callback lists, so the worker later dequeues them without
    /// calling anyone.
    /// </summary>
    public void CancelAll()
    {
        for (int i=0; i<pendingRequests.Count; ++i)
        {
            pendingRequests[i].callbacks.Clear();
        }
    }
    public void UnloadAll(bool destroy=true)
    {
        while(storedBundles.Count>0)
        {
            storedBundles[storedBundles.Count-1].bundle.Unload(destroy);
            storedBundles.RemoveAt(storedBundles.Count-1);
        }
        System.GC.Collect();
    }
    #endregion

    #region protected
    /// <summary>
    /// The first registration of a type wins; later calls with the same type are ignored.
    /// </summary>
    protected void AddType(TBundleType type, string uri, string dbKey)
    {
        if (types.ContainsKey(type))
        {
            return;
        }
        types.Add(type, new TypeInfo() { uri = uri, dbKey = dbKey });
    }
    protected void RemoveType(TBundleType type)
    {
        types.Remove(type);
    }

    /// <summary>
    /// Reads the version field from DataStorage.db[dbKey][id] and raises it to at least 1, so a
    /// stored 0 or a negative value gives 1.
    /// </summary>
    protected virtual int CalculateVersion(TBundleType type, string id)
    {
        var dbKey = types[type].dbKey;
        return Mathf.Max(1, DataStorage.db[dbKey][id].Get<int>("version"));
    }
    #endregion

    #region private

    //begin downloads worker
    System.Collections.IEnumerator _processDownloads()
    {
        // Set at the start so that GetBundle calls made while this coroutine waits on a download
        // only enqueue.
        processing = true;
        ABRequest curRequest=null;
        while (pendingRequests.Count > 0)
        {
            //take the next request
            curRequest = pendingRequests[0];
            pendingRequests.RemoveAt(0);
            
            //check for loaded bundle
            var storedIndex = _getStoredBundleIndex(curRequest.type, curRequest.id);
            // A bundle already in memory is dispatched at once without touching the disk or the
            // network.
            if (storedIndex != -1)
            {
                DispatchResult(curRequest, storedBundles[storedIndex].bundle);
                continue;
            }

            //build bundle request and query wait until request returns
            var www = BuildWWW(curRequest);
            // Waits frame by frame, stopping early once every callback has been removed.
            while(!www.isDone && curRequest.callbacks.Count>0)
            {
                yield return null;
            }

            //cleanup cancelled downloads
            if (curRequest.callbacks.Count==0)
            {
                // Nobody is waiting, so the download is dropped: nothing is stored, cached or
                // dispatched.
                www.Dispose();
                System.GC.Collect();
                continue;
            }

            //process and fire off callbacks
            if (www.error!=null || www.assetBundle==null)
            {
                // Callbacks still fire on failure, with a null bundle.
                var error = (www.error != null)? www.error : "Asset bundle was null";
                AyLog.LogError("[AssetBundleLoader] Unable to load (" + curRequest.type + "," + curRequest.id + "):  " + error);
                DispatchResult(curRequest, null);
                www.Dispose();
                continue;
            }
            else
            {
                //WWW objects must be loaded across two frames or Unity scrambles the internal data order for altasses
                yield return null;

                //being processing
                var newBundle = www.assetBundle;

                //save and mark the request as completed            
                _saveAssetBundle(www, curRequest.id, curRequest.version, curRequest.type);
                // Kept in memory even when caching to disk failed, so later requests for it skip
                // the download.
                StoredBundle sb = new StoredBundle() { id = curRequest.id, type = curRequest.type, bundle = newBundle };
                storedBundles.Add(sb);
                System.GC.Collect();

                //finally send off the bundle
                DispatchResult(curRequest, newBundle);
                www.Dispose();
            }

        } //end iteration

        //cleanup in case an assetBundle had an error on loading
        PurgeNullStoredBundles();
        // Cleared only after the queue is empty; the next GetBundle call starts a new worker.
        processing = false;

    } //end _processDownloads()


    /// <summary>
    /// Indices are pushed in ascending order and popped in descending order, so each removal leaves
    /// the remaining indices valid: nulls at 1 and 3 are removed as 3, then 1.
    /// </summary>
    void PurgeNullStoredBundles()
    {
        Stack<int> nullIndices = new Stack<int>();
        StoredBundle tmpBundle=null;
        for (int i = 0; i < storedBundles.Count; ++i)
        {
            tmpBundle = storedBundles[i];
            if (tmpBundle == null)
            {
                AyLog.LogError("found null storedBundle at index: " + i);
                nullIndices.Push(i);
            }
            else if (tmpBundle.bundle == null)
            {
                AyLog.LogError("found the bundle for (" + tmpBundle.type + "," + tmpBundle.id + ") to be null");
                nullIndices.Push(i);
            }
        }

        while(nullIndices.Count>0)
        {
            storedBundles.RemoveAt(nullIndices.Pop());
        }
    }
    #endregion

    #region helpers - all private

    /// <summary>
    /// Each exception is caught and logged, so one failing callback does not stop the others from
    /// being called.
    /// </summary>
    void DispatchResult(ABRequest request, AssetBundle bundle)
    {
        foreach (var callback in request.callbacks)
        {
            if (callback != null)
            {
                try
                {
                    callback(bundle, request.type, request.id);
                }
                catch (System.Exception e)
                {
                    AyLog.LogError("[ABL] error firing callback: " + e.Message);
                }
            }
        }
    }

    WWW BuildWWW(ABRequest request)
    {
        WWW www = null;
        // 1. Load locally if exists and newest version
        string existingFile = string.Empty;
        if (Application.platform == RuntimePlatform.WindowsPlayer)
            existingFile = Application.persistentDataPath + "\\" + rootFolderName + "\\" + types[request.type].uri + "\\" + request.id + ".unity3d";
        else
            existingFile = Application.persistentDataPath + "/" + rootFolderName + "/" + types[request.type].uri + "/" + request.id + ".unity3d";


        // Offline builds always load the local file. Otherwise the file is used only when the
        // request is not forced, the AyPrefs version equals the request version and the file
        // exists; a key never set reads 0, which never matches the default CalculateVersion
        // minimum of 1.
        if (Config.isOfflineBuild || (!request.forceDownload && (AyPrefs.GetInt("ABL_" + types[request.type].uri + "_" + request.id) == request.version && System.IO.File.Exists(existingFile))))
        {
            AyLog.Log("[ABLoader] Found file locally, loading!");
            www = new WWW("file://" + existingFile);
        }
        // 2. Else download from our server and save offline for next time
        else
        {
            AyLog.Log("[ABLoader] File [" + existingFile + "] not found local, downloading!");
            // For uri "chars", version 2 and id "hero" this gives baseUrl +
            // "chars/2/hero.unity3d".
            string url = baseUrl + types[request.type].uri + "/" + request.version + "/" + request.id + ".unity3d";
            www = new WWW(url);
        }
        return www;
    }

    // Stores cached versions of our downloads
    void _saveAssetBundle(WWW bundle, string id, int version, TBundleType type)
    {
        if (bundle.assetBundle == null)
            return;

        var folderName = types[type].uri;
        try 
        {
            if (!Directory.Exists(Application.persistentDataPath + "/" + rootFolderName))
                Directory.CreateDirectory(Application.persistentDataPath + "/" + rootFolderName);

            if (!Directory.Exists(Application.persistentDataPath + "/" + rootFolderName + "/" + folderName))
                Directory.CreateDirectory(Application.persistentDataPath + "/" + rootFolderName + "/" + folderName);
            
            string filename = Application.persistentDataPath + "/" + rootFolderName + "/" + folderName + "/" + id + ".unity3d";
            byte[] bytes = bundle.bytes;
            // The version key is written only after the file write returns, so a failed write
            // leaves the previous version entry; any exception is caught and logged as a warning.
            System.IO.File.WriteAllBytes(filename, bytes);

            // Store our version of the downloaded file
            AyPrefs.SetInt("ABL_" + folderName + "_" + id, version);
        } 
        catch 
        {
            AyLog.LogWarning("[ABLoader] couldn't cache file " + id);
        }
    } //end _saveAssetBundle()


    /// <summary>
    /// Skips entries that are null or whose bundle is null, and returns -1 when nothing matches.
    /// </summary>
    int _getStoredBundleIndex(TBundleType type, string id)
    {
        AyLog.Log("getting index");
        for (int i = 0; i < storedBundles.Count; ++i)
        {
            var sb = storedBundles[i];
            if (sb!= null && sb.id == id && sb.type.Equals(type) && sb.bundle!=null)
            {
                return i;
            }
        }
        return -1;
    }
    #endregion

} //end class
