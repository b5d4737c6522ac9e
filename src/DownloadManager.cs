/*
 * Queues and runs url downloads of three kinds: images turned into textures, raw bytes, and files
 * kept in a local cache whose path is returned. Requests are keyed by the escaped url, and a
 * repeat request for a url that is already running or waiting only adds its callback to the same
 * DownloadUrlInfo. At most five downloads run at once; the rest wait until Update, hooked to
 * MainApplication.OnUpdate by Init, starts them one per call. Each download runs as a coroutine
 * that writes the bytes to a hashed cache path, then calls every queued callback and drops the
 * entry from the running list. A string-to-long map (CacheFiles) is kept in PlayerPrefs and saved
 * when the app stops.
 */
using FrameWork.Event;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using hcore;

public class DownloadManager : Singleton<DownloadManager>
{
    [InitOnLoad]
    static void InitOnLoad()
    {
        // Runs once at load, so downloads queue without any caller calling Init.
        DownloadManager.instance.Init();
    }
    /// <summary>
    /// Each call adds Update to MainApplication.OnUpdate again, so calling it twice would make
    /// waiting downloads start twice as fast.
    /// </summary>
    public void Init()
    {
        EventManager.RegisterEventHandler<E_AppStoped>(OnAppStoped);

        MainApplication.OnUpdate += this.Update;
    }
    Dictionary<string, long> _CacheFiles;
    /// <summary>
    /// Loaded lazily on first access, so deleting cache files is what first reads the PlayerPrefs
    /// entry.
    /// </summary>
    Dictionary<string, long> CacheFiles
    {
        get
        {
            if (_CacheFiles == null)
            {
                LoadCacheFilesData();
            }
            return _CacheFiles;
        }
    }
    /// <summary>
    /// An empty or missing stored string gives a new empty map; otherwise the JSON is parsed into
    /// the map.
    /// </summary>
    void LoadCacheFilesData()
    {
        String str = UnityEngine.PlayerPrefs.GetString("CacheFiles", "");
        if(str.Length == 0)
        {
            _CacheFiles = new Dictionary<string, long>();
            return;
        }
        // Serializer.FromJson returns its result through the ref argument, so o starts as an empty
        // map of the expected type.
        object o =  new Dictionary<string, long>();
        Serializer.FromJson(str, typeof(Dictionary<string, long>),ref o);

        _CacheFiles = (Dictionary<string, long>)o;
    }
    /// <summary>
    /// Writes only when the map was loaded during this run, so an unloaded map never overwrites the
    /// stored one.
    /// </summary>
    public void SaveCacheFilesData()
    {
        if (_CacheFiles != null)
        {
            string json = Serializer.ToJson(typeof(Dictionary<string, long>), _CacheFiles);
            UnityEngine.PlayerPrefs.SetString("CacheFiles", json);
        }
    }
    void OnAppStoped(E_AppStoped evt)
    {
        SaveCacheFilesData();
    }
    /// <summary>
    /// Handed to image callbacks in place of a texture on an empty url or a failed download; it is
    /// not assigned in this class, so it stays null until set from elsewhere.
    /// </summary>
    public static Texture BrokenTexture;

    /// <summary>
    /// Upper bound on entries in _DownloadingList; CheckAndDownload and Update only start a
    /// download while the count is below it.
    /// </summary>
    readonly int maxDownloadCount = 5;
    /// <summary>
    /// Keyed by the escaped url; holds every texture built by an image download until a clear or
    /// delete call removes it.
    /// </summary>
    Dictionary<string, Texture> _TextureCache = new Dictionary<string, Texture>();
    /// <summary>
    /// Entries that have a coroutine started; each coroutine finds its own entry here by url to
    /// attach the request and deliver callbacks.
    /// </summary>
    Dictionary<string, DownloadUrlInfo> _DownloadingList = new Dictionary<string, DownloadUrlInfo>();
    /// <summary>
    /// Entries waiting for a free slot; a url is never in both lists at once, because
    /// CheckAndDownload checks both before adding.
    /// </summary>
    Dictionary<string, DownloadUrlInfo> _WaitDownloadList = new Dictionary<string, DownloadUrlInfo>();
    /// <summary>
    /// Base64 padding character stripped from hashes by GenerateCacheFileName.
    /// </summary>
    char[] padding = new char[] { '=' };
    /// <summary>
    /// Tag passed with every coroutine so ClearAll can ask the coroutine manager to kill them as a
    /// group.
    /// </summary>
    static string tag = "DownloadManager";
    /// <summary>
    /// Starts at most one waiting download per call, and only while fewer than five are running.
    /// Dictionary enumeration order is not specified, so the first value found is not promised to
    /// be the oldest request.
    /// </summary>
    public void Update()
    {
        if(_DownloadingList.Count < maxDownloadCount)
        {
            if(_WaitDownloadList.Count > 0)
            {
                DownloadUrlInfo p = null;
                foreach (var v in _WaitDownloadList.Values)
                {
                    p = v;
                    break;
                }
                // Removed from the wait list before StartDownload adds it to the running list, so
                // the url is never in both.
                _WaitDownloadList.Remove(p.url);
                StartDownload(p);
            }
        }
    }

    /// <summary>
    /// An empty escaped url reports failure at once; otherwise the download uses the ".data"
    /// extension and no hash check.
    /// </summary>
    public void DownloadBytes(string url, Action<bool, byte[]> callback)
    {
        string path = System.Uri.EscapeUriString(url);
        if (string.IsNullOrEmpty(path))
        {
            if (callback != null)
                callback(false, null);
            return;
        }
        CheckAndDownload(path, new CallbackParam(null, callback), DownloadUrlInfo.DownloadType.Bytes, "", ".data",false);
    }

    /// <summary>
    /// The escaped url is the key for the texture cache and both download lists, so the same text
    /// must be used to clear or delete it later.
    /// </summary>
    public void DownloadImage(string url, string hash, int size, Action<Texture> callback,bool checkHash = false)
    {
        string path = System.Uri.EscapeUriString(url);
        if (string.IsNullOrEmpty(path))
        {
            LogSystem<FrameworkLog>.Error("empty url!");
            if (callback != null)
                callback(BrokenTexture);
            return;
        }
        // A texture already built is handed back synchronously and no download is started.
        if (_TextureCache.ContainsKey(path))
        {
            if (callback != null)
                callback(_TextureCache[path]);
            return;
        }

        CheckAndDownload(path, new CallbackParam(callback, null), DownloadUrlInfo.DownloadType.Image, hash,".img", checkHash);
    }
    /// <summary>
    /// The callback gets the path of the cached file, or an empty string on an empty url or a
    /// failed download.
    /// </summary>
    public void DownloadLocal(string url,string fileextention, Action<string> callback)
    {
        string path = System.Uri.EscapeUriString(url);
        if (string.IsNullOrEmpty(path))
        {
            if (callback != null)
                callback("");
            return;
        }
        CheckAndDownload(path, new CallbackParam(callback), DownloadUrlInfo.DownloadType.LocalFile, "", fileextention,false);
    }
    /// <summary>
    /// Duplicate requests are merged: a url already running or waiting only gains another callback,
    /// and its type, hash, extension and checkHash stay as first set. A new url starts now when
    /// fewer than five are running; otherwise it waits for Update. For example, with five running,
    /// a sixth distinct url goes to the wait list and starts on the first Update after one
    /// finishes.
    /// </summary>
    void CheckAndDownload(string url, CallbackParam param, DownloadUrlInfo.DownloadType type, string hash, string fileextention,bool checkHash)
    {
        if (_DownloadingList.ContainsKey(url))
        {
            _DownloadingList[url].AddCallbackParam(param);
        }
        else if (_WaitDownloadList.ContainsKey(url))
        {
            _WaitDownloadList[url].AddCallbackParam(param);
        }
        else
        {
            if (_DownloadingList.Count < maxDownloadCount)
            {
                DownloadUrlInfo info = new DownloadUrlInfo(url, hash);
                info.AddCallbackParam(param);
                info.type = type;
                info.fileextention = fileextention;
                info.checkHash = checkHash;
                this.StartDownload(info);
            }
            else
            {
                DownloadUrlInfo info = new DownloadUrlInfo(url, hash);
                info.AddCallbackParam(param);
                info.type = type;
                info.fileextention = fileextention;
                info.checkHash = checkHash;
                _WaitDownloadList.Add(url, info);
            }
        }
    }

    /// <summary>
    /// The entry is added to the running list before its coroutine starts, because the coroutine
    /// looks it up by url to attach the request and deliver callbacks. The type picks the
    /// coroutine: Image, Bytes, or anything else as a local file.
    /// </summary>
    void StartDownload(DownloadUrlInfo info)
    {
        _DownloadingList.Add(info.url, info);
        if(info.type == DownloadUrlInfo.DownloadType.Image)
        {
			BaseCoroutineManager.instance.RunCoroutine(StartDownloadImageCloud(info.url,info.hash,info.fileextention,info.checkHash), tag);
        }
        else if(info.type == DownloadUrlInfo.DownloadType.Bytes)
        {
            BaseCoroutineManager.instance.RunCoroutine(StartDownloadBytes(info.url,info.fileextention), tag);
        }
        else
        {
            BaseCoroutineManager.instance.RunCoroutine(StartDownloadLocal(info.url, info.fileextention), tag); 
        }
    }
    public string GenerateCacheFileName(string url,bool image,string fileextention)
    {
        // Base64 hash made safe for file names by dropping the '=' padding and swapping '+' and
        // '/'. The files are spread over 32 subfolders by a hash that is the same in every run; for
        // example a hash code of -45 gives -45 % 32 = -13, so folder 13.
        string path = HashUtils.ComputeStringHash(url).TrimEnd(padding).Replace('+', '-').Replace('/', '_');
        // Images and other data go to separate image and data folders; the extension is appended
        // exactly as given.
        if (image)
            return BasePlatform.CacheStoragePath + "/image/" + Math.Abs((int)Hash.hash(path) % 32) + "/" + path + fileextention;
        return BasePlatform.CacheStoragePath + "/data/" + Math.Abs((int)Hash.hash(path) % 32) + "/" + path + fileextention;
    }
    /// <summary>
    /// Writes data only if nothing exists at the path yet; a failure to create the folder or the
    /// file is logged and not thrown.
    /// </summary>
    public void CacheFile(string path, byte[] data)
    {
        if (!File.Exists(path))
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream fs = File.Create(path, data.Length))
                    fs.Write(data, 0, data.Length);
            }
            catch (Exception e)
            {
                LogSystem<FrameworkLog>.Error("Cache File " + path + " " + e.Message);
            }
        }
    }
    /// <summary>
    /// With a cached file, the request reads it through a local url from the platform instead of
    /// the network; fullUrl keeps the original key used by the lists.
    /// </summary>
    System.Collections.Generic.IEnumerator<float> StartDownloadBytes(string url, string fileextention)
    {
        string path = GenerateCacheFileName(url,false, fileextention);
        string fullUrl = url;
        Debug.Log("byte cache path:" + path);
        if (File.Exists(path))
        {
            url = BasePlatform.instance.GetLocalUrl(path);
        }
        HttpWWW www = HttpWWW.CreateWWWMethod(url);

        // Attaching the request lets IsDownloading poll it and lets a stop clear it.
        if (_DownloadingList.ContainsKey(fullUrl))
        {
            _DownloadingList[fullUrl].SetWWW(www);
        }
        // Yields one step at a time until the request is done, its entry is gone, or its request
        // object has been cleared.
        while (IsDownloading(fullUrl))
        {
            yield return 0;
        }
        // An entry removed meanwhile by a stop or clear ends the coroutine without any callback.
        if (!_DownloadingList.ContainsKey(fullUrl))
            yield break;
        bool success = false;
        byte[] bytes = null;
        if (www.isDone)
        {
            if (www.error == null)
            {
                success = true;
                // An empty body still counts as success but passes null bytes and writes no file.
                if (www.bytes.Length != 0)
                {
                    // A file already present, as in a cache hit, is not rewritten.
                    if (!File.Exists(path))
                    {
                        try
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
							using (FileStream fs = File.Create(path, www.bytes.Length))
                                fs.Write(www.bytes, 0, www.bytes.Length);
                        }
                        catch (Exception e)
                        {
                            LogSystem<FrameworkLog>.Error("StartDownloadBytes " + url + " " + e.Message);
                        }
                    }
                    bytes = www.bytes;
                }
                else
                    bytes = null;
            }
            else
            {
                success = false;
                LogSystem<FrameworkLog>.Error("StartDownloadBytes ERROR:" + www.error + "  url:" + www.url);
            }

            // Callbacks run before the entry is removed, so a callback that requests the same url
            // again is merged into this finished entry and never called.
            if (_DownloadingList.ContainsKey(fullUrl))
            {
                _DownloadingList[fullUrl].OnBytesDownload(success, bytes);
                _DownloadingList.Remove(fullUrl);
            }
        }
    }
    /// <summary>
    /// Unlike bytes and images, a cached file skips the request entirely and its existing path is
    /// reported at once.
    /// </summary>
    System.Collections.Generic.IEnumerator<float> StartDownloadLocal(string url, string fileextention)
    {
        string path = GenerateCacheFileName(url,false, fileextention);
        string fullUrl = url;
        Debug.Log("byte cache path:" + path);
        if (!File.Exists(path))
        {
            HttpWWW www = HttpWWW.CreateWWWMethod(url);

            if (_DownloadingList.ContainsKey(fullUrl))
            {
                _DownloadingList[fullUrl].SetWWW(www);
            }
            // Same wait and stop handling as StartDownloadBytes.
            while (IsDownloading(fullUrl))
            {
                yield return 0;
            }
            if (!_DownloadingList.ContainsKey(fullUrl))
                yield break;

            bool success = false;

            if (www.isDone)
            {
                if (www.error == null)
                {
                    success = true;
                    if (www.bytes.Length != 0)
                    {
                        if (!File.Exists(path))
                        {
                            try
                            {
                                Directory.CreateDirectory(Path.GetDirectoryName(path));
                                using (FileStream fs = File.Create(path, www.bytes.Length))
                                    fs.Write(www.bytes, 0, www.bytes.Length);
                            }
                            catch (Exception e)
                            {
                                LogSystem<FrameworkLog>.Error("StartDownloadBytes " + url + " " + e.Message);
                            }
                        }
                    }
                }
                else
                {
                    LogSystem<FrameworkLog>.Error("StartDownloadBytes ERROR:" + www.error + "  url:" + www.url);
                }
                // Failure, or no file written, is reported to callers as an empty path.
                if (!success || !File.Exists(path))
                    path = "";
            }
        }
        // Reached both after a download and straight away on a cache hit.
        if (_DownloadingList.ContainsKey(fullUrl))
        {
            _DownloadingList[fullUrl].OnDownloadLocal(path);
            _DownloadingList.Remove(fullUrl);
        }
    }

    /// <summary>
    /// An image already cached is read through a local url; fresh bytes are written to the cache
    /// before the texture is built. Only a file that was already cached is hash-checked, and only
    /// when checkHash is set and hash is not empty.
    /// </summary>
    System.Collections.Generic.IEnumerator<float> StartDownloadImageCloud(string url,string hash,string fileextention,bool checkHash)
    {
        string path = GenerateCacheFileName(url,true, fileextention);
        string fullUrl = url;
        if (File.Exists(path))
        {
            url = BasePlatform.instance.GetLocalUrl(path);
        }

        LogSystem<FrameworkLog>.Info("StartDownloadImageCloud:" + fullUrl + " url:" + url);

        HttpWWW www = HttpWWW.CreateWWWMethod(url);

        if (_DownloadingList.ContainsKey(fullUrl))
        {
            _DownloadingList[fullUrl].SetWWW(www);
        }
        while (IsDownloading(fullUrl))
        {
            yield return 0;
        }
        if (!_DownloadingList.ContainsKey(fullUrl))
            yield break;

        if (www.isDone)
        {
            // An error or an empty body reports null, which CallbackParam turns into BrokenTexture
            // for each caller.
            if (www.error == null && www.bytes.Length != 0)
            {
                if (!File.Exists(path))
                {
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(path));
                        using (FileStream fs = File.Create(path, www.bytes.Length))
                            fs.Write(www.bytes, 0, www.bytes.Length);
                    }
                    catch (Exception e)
                    {
                        LogSystem<FrameworkLog>.Error("DoDownloadImage " + fullUrl + " " + e.Message);
                    }
                }else if(checkHash)
                {
                    // The computed hash must start with the given hash, so a shorter prefix of the
                    // full hash is enough to pass.
                    if (hash != "")
                    {
                        string filehash = HashUtils.ComputeStringHash(www.bytes);
						if (!filehash.StartsWith(hash))
                        {
                            // The cached copy is corrupt: it is dropped and reported as a failure.
                            File.Delete(path);
                            _DownloadingList[fullUrl].OnImageDownload(null);
                            _DownloadingList.Remove(fullUrl);
                            yield break;
                        }
                    }
                }
                Texture2D resultTexture = new Texture2D(2, 2, TextureFormat.ARGB32, false, false);
                www.LoadImageIntoTexture(resultTexture);

                // Cached under fullUrl, the escaped url, so later DownloadImage calls for it
                // return at once.
                _TextureCache[fullUrl] = resultTexture;
                
                if (_DownloadingList.ContainsKey(fullUrl))
                {
                    _DownloadingList[fullUrl].OnImageDownload(resultTexture);
                    _DownloadingList.Remove(fullUrl);
                }
            }
            else
            {
                if(_DownloadingList.ContainsKey(fullUrl))
                {
                    _DownloadingList[fullUrl].OnImageDownload(null);
                    _DownloadingList.Remove(fullUrl);
                }
            }

        }
    }
    
    /// <summary>
    /// True only while the url is running with a request object that is not done; a missing entry
    /// or a cleared request object gives false, which ends the waiting loops.
    /// </summary>
    bool IsDownloading(string url)
    {
        if (_DownloadingList.ContainsKey(url))
        {
            if (_DownloadingList[url].wwwObj != null)
            {
                if (!_DownloadingList[url].wwwObj.isDone)
                {
                    return true;
                }
            }

            return false;
        }
        return false;
    }
    /// <summary>
    /// The coroutine of a stopped url then finds no entry and exits, so its callers are never
    /// notified.
    /// </summary>
    void StopDownload(string url)
    {
        // Takes the escaped key that downloads are filed under.
        string path = url;
        if (_DownloadingList.ContainsKey(path))
        {
            _DownloadingList[path].StopDownload();
            _DownloadingList.Remove(path);
        }
        _WaitDownloadList.Remove(path);
    }

    /// <summary>
    /// The texture is dropped from the cache but not destroyed here, unlike ClearBy.
    /// </summary>
    public void DelImageCache(string url)
    {
        // Downloads are keyed by the escaped url; images use the ".img" extension.
        url = Uri.EscapeUriString(url);
        string cachedFile = GenerateCacheFileName(url,true, ".img");
        if (File.Exists(cachedFile))
        {
            try
            {
                File.Delete(cachedFile);
                CacheFiles.Remove(cachedFile);
            }
            catch (IOException e)
            {
                LogSystem<FrameworkLog>.Error("File.Delete path=" + cachedFile + " failure, " + e.Message);
            }
        }
        _TextureCache.Remove(url);
    }
    /// <summary>
    /// Stops the download of one url and destroys its texture, so a texture handed out earlier by a
    /// callback is destroyed too.
    /// </summary>
    public void ClearBy(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        // Downloads and textures are stored under the escaped url.
        url = Uri.EscapeUriString(url);
        StopDownload(url);

        if (_TextureCache.ContainsKey(url))
        {
            UnityEngine.GameObject.Destroy(_TextureCache[url]);
            _TextureCache.Remove(url);
        }
    }
	/// <summary>
	/// Matching is a plain substring test on the escaped keyword: running and waiting downloads and
	/// cached textures whose keys do not contain it are stopped or destroyed. Keys are gathered
	/// first because a Dictionary cannot change while it is being enumerated. For example, keyword
	/// icons keeps every key containing icons and clears the rest.
	/// </summary>
	void ClearAllExcept(string keywords)
	{
        if(string.IsNullOrEmpty(keywords))
        {
            return ;
        }
        string uri = System.Uri.EscapeUriString(keywords);
        List<string> clearingList = new List<string>();
        foreach (string key in _WaitDownloadList.Keys)
        {
            if (key.IndexOf(uri) == -1)
            {
                clearingList.Add(key);
            }
        }
        foreach (string key in _DownloadingList.Keys)
        {
            if (key.IndexOf(uri) == -1)
            {
                clearingList.Add(key);
            }
        }
        foreach (string key in clearingList)
        {
            StopDownload(key);
        }
        clearingList.Clear();
        foreach (string key in _TextureCache.Keys)
        {
            if (key.IndexOf(uri) == -1)
            {
                clearingList.Add(key);
            }
        }

        foreach (string key in clearingList)
        {
            UnityEngine.GameObject.Destroy(_TextureCache[key]);
            _TextureCache.Remove(key);
        }
    }
    /// <summary>
    /// The inverse of ClearAllExcept: only keys that contain the escaped keyword are stopped and
    /// destroyed.
    /// </summary>
    public void ClearAllWith(string keywords)
    {
        if (string.IsNullOrEmpty(keywords))
        {
            return;
        }
        string uri = System.Uri.EscapeUriString(keywords);
        List<string> clearingList = new List<string>();
        foreach (string key in _WaitDownloadList.Keys)
        {
            if (key.IndexOf(uri) != -1)
            {
                clearingList.Add(key);
            }
        }
        foreach (string key in _DownloadingList.Keys)
        {
            if (key.IndexOf(uri) != -1)
            {
                clearingList.Add(key);
            }
        }
        foreach (string key in clearingList)
        {
            StopDownload(key);
        }
        clearingList.Clear();
        foreach (string key in _TextureCache.Keys)
        {
            if (key.IndexOf(uri) != -1)
            {
                clearingList.Add(key);
            }
        }

        foreach (string key in clearingList)
        {
            UnityEngine.GameObject.Destroy(_TextureCache[key]);
            _TextureCache.Remove(key);
        }
    }

    /// <summary>
    /// Stops and empties both lists and destroys every cached texture; no callbacks run. Coroutines
    /// that keep running find their entry gone at their next check and exit.
    /// </summary>
    public void ClearAll()
	{
		foreach(var v in _DownloadingList.Values)
		{
			v.StopDownload();
		}
		_DownloadingList.Clear ();

        BaseCoroutineManager.instance.KillCoroutines(tag);

        foreach (var v in _WaitDownloadList.Values)
        {
            v.StopDownload();
        }
        _WaitDownloadList.Clear();


        foreach (var v in _TextureCache.Values)
		{
			UnityEngine.GameObject.Destroy(v);
		}
		_TextureCache.Clear ();
	}

    public void ClearExceptHeadIcon()
    {
    }

    /// <summary>
    /// Clears the image and data cache folders; the folders themselves stay, because
    /// DeleteDirectory removes only what is inside them.
    /// </summary>
    public void ClearCacheStorageDirectory()
	{
		string imagePath = BasePlatform.CacheStoragePath + "/image/";
		string dataPath = BasePlatform.CacheStoragePath + "/data/";
		DeleteDirectory (imagePath);
		DeleteDirectory (dataPath);
    }

	/// <summary>
	/// Recurses into subfolders, clearing a read-only flag before deleting each file and removing
	/// its path from CacheFiles. An exception ends the loop in the folder where it happens and is
	/// only logged, because each recursive call catches its own errors, so the parent folder
	/// carries on.
	/// </summary>
	private void DeleteDirectory(string dir)
	{
		if (Directory.Exists(dir))
		{
			try
			{
                LogSystem<FrameworkLog>.Debug("DeleteDirectory:"+dir);
				string[] childFileSystemEntries = Directory.GetFileSystemEntries(dir);
				foreach (string text in childFileSystemEntries)
				{
					if (File.Exists(text))
					{
						FileInfo fileInfo = new FileInfo(text);
						if (fileInfo.Attributes.ToString().IndexOf("ReadOnly") != -1)
						{
							fileInfo.Attributes = FileAttributes.Normal;
						}
						File.Delete(text);
						CacheFiles.Remove(text);
					}
					else
					{
						DeleteDirectory(text);
					}
				}
			}
			catch (Exception e)
			{
				LogSystem<FrameworkLog>.Error(e.Message);
			}
		}
	}

    /// <summary>
    /// One caller's callback; the constructor chosen sets either the image and bytes callbacks or
    /// the local one, and null callbacks are skipped.
    /// </summary>
    class CallbackParam
    {
        public Action<Texture> downloadImageCallback;
        public Action<bool, byte[]> downloadByteCallback;
        public Action<string> downloadLocalCallback;
        public CallbackParam(Action<Texture> imageCallback, Action<bool, byte[]> byteCallback)
        {
            downloadImageCallback = imageCallback;
            downloadByteCallback = byteCallback;
        }
        public CallbackParam(Action<string> localCallback)
        {
            downloadLocalCallback = localCallback;
        }
        public void OnImageDownload(Texture tex)
        {
            if (downloadImageCallback != null)
            {
                try
                {
                    // A null texture becomes BrokenTexture, which may itself be null.
                    if (tex == null)
                        downloadImageCallback(DownloadManager.BrokenTexture);
                    else
                        downloadImageCallback(tex);
                }
                catch (Exception e)
                {
                    LogSystem<FrameworkLog>.Error("OnImageDownload " + downloadImageCallback + " " + e.Message);
                }
            }
        }
        public void OnBytesDownload(bool success, byte[] bytes)
        {
            // As for images, exceptions thrown by a callback are logged so the other callers still
            // run and the download is still finished.
            if (downloadByteCallback != null)
            {
                try
                {
                    downloadByteCallback(success, bytes);
                }
                catch (Exception e)
                {
                    LogSystem<FrameworkLog>.Error("OnBytesDownload " + downloadByteCallback + " " + e.Message);
                }
            }
        }
        public void OnDownloadLocal(string path)
        {
            if (downloadLocalCallback != null)
            {
                try
                {
                    downloadLocalCallback(path);
                }
                catch (Exception e)
                {
                    LogSystem<FrameworkLog>.Error("OnDownloadLocal " + downloadLocalCallback + " " + e.Message);
                }
            }
        }
    }

    /// <summary>
    /// One entry per url, shared by every request for it; callbacks run in the order they were
    /// added.
    /// </summary>
    class DownloadUrlInfo
    {
        public enum DownloadType
        {
            Image = 0,
            Bytes = 1,
            LocalFile = 2,
        }
        public string url;
        public HttpWWW wwwObj;
        public DownloadType type;
        public string hash;
        public string fileextention;
        public bool checkHash;
        public List<CallbackParam> downloadingList = new List<CallbackParam>();
        public DownloadUrlInfo(string url, string hash)
        {
            this.url = url;
            this.hash = hash;
        }
        public void AddCallbackParam(CallbackParam param)
        {
            downloadingList.Add(param);
        }
        public void SetWWW(HttpWWW obj)
        {
            wwwObj = obj;
        }
        /// <summary>
        /// Only drops the reference, which makes IsDownloading return false for this url.
        /// </summary>
        public void StopDownload()
        {
            if (wwwObj != null)
            {
                wwwObj = null;
            }
        }
        public void OnImageDownload(Texture tex)
        {
            foreach (var p in downloadingList)
            {
                p.OnImageDownload(tex);
            }
        }
        public void OnBytesDownload(bool success, byte[] bytes)
        {
            foreach (var p in downloadingList)
            {
                p.OnBytesDownload(success, bytes);
            }
        }
        public void OnDownloadLocal(string path)
        {
            foreach (var p in downloadingList)
            {
                p.OnDownloadLocal(path);
            }
        }
    }
}
