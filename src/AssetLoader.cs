/*
 * Resolves resource names to assets, text and bytes, either from loose editor files under
 * "Assets/Game/Bundle/" or from versioned asset bundles listed in the local version data. Loads
 * are cached per name, and concurrent requests for the same name share one load.
 * StreamingAssetsManager queues file, bundle and download tasks, runs a bounded number of them
 * each Update and tracks progress. It also owns the local and remote version objects that
 * AssetLoader queries, so BeginInitLocalOnly must complete before any bundle lookup. ResUtils adds
 * file helpers, a Resources.Load cache and bundle header and XOR routines, and the script actions
 * fire other actions on lifecycle events, by reflection or per collection item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using hcore;
using UnityEngine;

public class AssetLoader : Singleton<AssetLoader>
{
	#region APIs

	/// <summary>
	/// Only consulted in the editor: when false there, loads read loose files instead of bundles.
	/// Outside play mode loose files are used whatever this holds.
	/// </summary>
	public static bool loadFromAssetBundle = true;
	/// <summary>
	/// Extension lists are tried in array order and the first existing file wins, so for a texture
	/// ".png" beats ".jpg".
	/// </summary>
	static string[] soundExt = { ".wav", ".ogg", ".mp3" };
	static string[] animExt = { ".anim" };
	static string[] prefabExt = { ".prefab" };
	static string[] textureExt = { ".png", ".jpg", ".PNG", ".JPG" };
	static string[] materialExt = { ".mat" };

	/// <summary>
	/// Must be assigned before any loose-file load, because LoadAssetAtPath invokes it directly and
	/// casts the result to T; a non-null object of another type makes the cast throw.
	/// </summary>
	public static Func<string, Type, UnityEngine.Object> LoadAssetFunc;
	#endregion

	static public T LoadAssetAtPath<T>(string assetPath) where T : UnityEngine.Object
	{
		return (T)LoadAssetFunc(assetPath, typeof(T));
	}

	/// <summary>
	/// Returns null when the group is absent from verLocal; otherwise the group's own lookup
	/// decides. This dereferences verLocal, so it needs BeginInitLocalOnly to have run.
	/// </summary>
	ResMgr.VerResInfo GetResInfo(string name, string groupName)
	{
		ResMgr.VerGroupInfo vg;
		if (Singleton<StreamingAssetsManager>.instance.verLocal.groups.TryGetValue(groupName, out vg))
		{
			return vg.GetResInfo(name);
		}

		return null;
	}

	/// <summary>
	/// True only when an entry exists and is flagged needupdate; unknown names report false.
	/// </summary>
	public bool IsResChanged(string name, string groupName)
	{
		var info = GetResInfo(name, groupName);
		return null != info && info.needupdate;
	}


	/// <summary>
	/// Finished loads keyed by name alone, null results included, so a missing asset is not retried
	/// and the same name requested as another type is cast from the cached object.
	/// </summary>
	Dictionary<string, UnityEngine.Object> _cached = new Dictionary<string, UnityEngine.Object>();
	/// <summary>
	/// Callbacks waiting on a load that is still in flight, keyed by name; an entry exists only
	/// between the first request and loadFinish.
	/// </summary>
	Dictionary<string, List<Action<UnityEngine.Object>>> _loadingCallbacks = new Dictionary<string, List<Action<UnityEngine.Object>>>();
	/// <summary>
	/// Three paths: a cached name calls onLoad at once; an in-flight name appends onLoad to the
	/// waiting list; otherwise a new list is registered and loadImp started. Only the first
	/// request's unload flag reaches loadImp.
	/// </summary>
	void LoadFromCache<T>(string name, Action<T> onLoad, Action<string, Action<T>, bool> loadImp, bool unload) where T : UnityEngine.Object
	{
		UnityEngine.Object cache;
		if (_cached.TryGetValue(name, out cache))
		{
			onLoad((T)cache);
			return;
		}
		List<Action<UnityEngine.Object>> callbacks;
		if (_loadingCallbacks.TryGetValue(name, out callbacks))
		{
			callbacks.Add((res) => { onLoad((T)res); });
		}
		else
		{
			callbacks = new List<Action<UnityEngine.Object>>();
			callbacks.Add((res) => { onLoad((T)res); });
			// Registered before loadImp runs because a loader may finish synchronously, and
			// loadFinish reads this list to deliver results.
			_loadingCallbacks.Add(name, callbacks);

			// Runs every waiting callback in request order, then moves the name from the in-flight
			// table to the cache.
			Action<T> loadFinish = (cache1) =>
			{
				List<Action<UnityEngine.Object>> cbs;
				if (_loadingCallbacks.TryGetValue(name, out cbs))
				{
					foreach (var f in cbs)
					{
						f(cache1);
					}
				}
				_loadingCallbacks.Remove(name);

				_cached.Add(name, cache1);
			};
			loadImp(name, loadFinish, unload);
		}
	}

	public void LoadTexture(string name, Action<Texture2D> onLoad)
	{
		// Textures always pass unload = true.
		LoadFromCache(name, onLoad, LoadTextureImp, true);
	}
	void LoadTextureImp(string name, Action<Texture2D> onLoad, bool unload)
	{
    
		if (!Application.isPlaying || (!loadFromAssetBundle && BasePlatform.instance.isEditor))
		{
			// Example: name "ui/icon" tries "Assets/Game/Bundle/ui/icon.png", then ".jpg", ".PNG",
			// ".JPG".
			var exts = GetResExtList<Texture>();
			for (int i = 0; i < exts.Length; i++)
			{
				string path = "Assets/Game/Bundle/" + name + exts[i];
				if (File.Exists(path))
				{
					var texture = LoadAssetAtPath<Texture2D>(path);
					if (null == texture)
					{
						LogSystem<FrameworkLog>.Error("load fail: " + path);
					}
					// A null texture is still delivered after the error is logged, so callers must
					// handle null.
					onLoad(texture);
					return;
				}
			}

			LogSystem<FrameworkLog>.Error("Asset name not found in local bundle. path:" + name);
			onLoad(null);
		}
		else
		{
			// The bundle key is the lower-cased name plus ".data" in the platform group, e.g.
			// "UI/Icon" becomes "ui/icon.data".
			var info = GetResInfo(name.ToLower() + ".data", BasePlatform.instance.PlatformString);
			if (info == null)
			{
				LogSystem<FrameworkLog>.Error("Asset name not found in local AssetList. Rebuid AssetList!!! path:" + name);
				onLoad(null);
				return;
			}
      info.BeginLoadAssetBundle((bundle, tag) =>
			{
				foreach (var filename in bundle.GetAllAssetNames())
				{
					// The first asset containing the lower-cased name wins, but a match at index 0
					// is not counted; with no match onLoad gets null.
					if (filename.IndexOf(name.ToLower()) > 0)
					{
						onLoad(bundle.LoadAsset<Texture2D>(filename));
						return;
					}
				}
				onLoad(null);
			}, unload);
		}
	}

	/// <summary>
	/// Text lookups use the common group and the name plus ".txt" without lower-casing; on failure
	/// the callback receives two empty strings.
	/// </summary>
	public void LoadString(string name, Action<string, string> onLoad)
	{
		if (!Application.isPlaying || (!loadFromAssetBundle && BasePlatform.instance.isEditor))
		{
			string path = "Assets/Game/Bundle/" + name + ".txt";
			var txt = LoadAssetAtPath<TextAsset>(path);
			if (null == txt)
			{
				LogSystem<FrameworkLog>.Error("load fail: " + path);
				onLoad("", "");
				return;
			}
			onLoad(txt.text, "");
		}
		else
		{
			var info = GetResInfo(name + ".txt", ResUtils.CommonGroupName);
			if (info == null)
			{
				LogSystem<FrameworkLog>.Error("Asset name not found in local AssetList. Rebuid AssetList!!! path:" + name);
				onLoad("", "");
				return;
			}
			info.BeginLoadString(onLoad);
		}
	}

	/// <summary>
	/// Synchronous counterpart of the callback overload; returns "" rather than null when the file
	/// or entry is missing.
	/// </summary>
	public string LoadString(string name)
	{
		if (!Application.isPlaying || (!loadFromAssetBundle && BasePlatform.instance.isEditor))
		{
			string path = "Assets/Game/Bundle/" + name + ".txt";
			var txt = LoadAssetAtPath<TextAsset>(path);
			if (null == txt)
			{
				LogSystem<FrameworkLog>.Error("load fail: " + path);
				return "";
			}
			return txt.text;
		}
		else
		{
			var info = GetResInfo(name + ".txt", ResUtils.CommonGroupName);
			if (info == null)
			{
				LogSystem<FrameworkLog>.Error("Asset name not found in local AssetList. Rebuid AssetList!!! path:" + name);
				return "";
			}
			return info.LoadString();
		}
	}

	public void LoadAsset<T>(string name, Action<T> onLoad, bool unload = true) where T : UnityEngine.Object
	{
		LoadFromCache(name, onLoad, LoadAssetImp<T>, unload);
	}


	void LoadAssetImp<T>(string name, Action<T> onLoad, bool unload) where T : UnityEngine.Object
	{
		if (!Application.isPlaying || (!loadFromAssetBundle && BasePlatform.instance.isEditor))
		{
			// Unlike LoadTextureImp, the loose-file search is wrapped in a Post to
			// MainLogic.Instance instead of running inline.
			MainLogic.Instance.Post(() =>
			{
				var exts = GetResExtList<T>();
				for (int i = 0; i < exts.Length; i++)
				{
					string path = "Assets/Game/Bundle/" + name + exts[i];
					if (File.Exists(path))
					{
						var res = LoadAssetAtPath<T>(path);
						if (null == res)
						{
							LogSystem<FrameworkLog>.Error("load fail: " + path);
							onLoad(null);
							return;
						}

						onLoad(res);
						return;
					}
				}
				LogSystem<FrameworkLog>.Error("Asset name not found in local bundle. path:" + name);
				onLoad(null);
			});
		}
		else
		{
			var info = GetResInfo(name.ToLower() + ".data", BasePlatform.instance.PlatformString);
			if (info == null)
			{
				LogSystem<FrameworkLog>.Error("Asset name not found in local AssetList. Rebuid AssetList!!! path:" + name);
				onLoad(null);
				return;
			}
			info.BeginLoadAssetBundle((bundle, tag) =>
			{
				foreach (var filename in bundle.GetAllAssetNames())
				{
					if (filename.IndexOf(name.ToLower()) > 0)
					{
						var res = bundle.LoadAsset<T>(filename);
						// In the editor a loaded GameObject has every shared material, including
						// on inactive children, rebound to the shader Shader.Find returns for the
						// same name; materials whose shader is not found are left as they are.
						if (BasePlatform.instance.isEditor && res.IsInstance<GameObject>())
						{
							var go = res as GameObject;
							if (go != null)
							{
								var renders = go.GetComponentsInChildren<Renderer>(true);
								foreach (var re in renders)
								{
									var mats = re.sharedMaterials;
									foreach (var m in mats)
									{
										if (m != null)
										{
											var s = Shader.Find(m.shader.name);
											if (s != null)
											{
												m.shader = s;
											}
										}
									}
								}
							}
						}
						onLoad(res);
						return;
					}
				}
				onLoad(null);
			}, unload);
		}
	}

	/// <summary>
	/// onLoad may be null, as BeginInitLocalOnly passes; it is forwarded unchanged to
	/// BeginLoadAssetBundle.
	/// </summary>
	public void LoadAssetBundle(string name, Action<AssetBundle, string> onLoad, bool unload)
	{
		var info = GetResInfo(name.ToLower() + ".data", BasePlatform.instance.PlatformString);
		if (info == null)
		{
			// A missing "scene/" bundle is not logged, but the callback, when there is one, still
			// receives null and "".
			if (!name.StartsWith("scene/"))
			{
				LogSystem<FrameworkLog>.Error("Asset name not found in local AssetList. Rebuid AssetList!!! path:" + name);
			}
			if (onLoad != null)
				onLoad(null, "");
			return;
		}
		info.BeginLoadAssetBundle(onLoad, unload);
	}

	/// <summary>
	/// Byte lookups use the name exactly as given, with no lower-casing or extension, in the common
	/// group.
	/// </summary>
	public void LoadBytes(string name, Action<byte[], string> onLoad)
	{
		var info = GetResInfo(name, ResUtils.CommonGroupName);
		if (info == null)
		{
			LogSystem<FrameworkLog>.Error("Asset name not found in local AssetList. Rebuid AssetList!!! path:" + name);
			onLoad(null, "");
			return;
		}
		info.BeginLoadBytes(onLoad);
	}

	public byte[] LoadBytes(string name)
	{
		var info = GetResInfo(name, ResUtils.CommonGroupName);
		if (info == null)
		{
			LogSystem<FrameworkLog>.Error("Asset name not found in local AssetList. Rebuid AssetList!!! path:" + name);
			return null;
		}

		// Synchronous form; returns null when the entry is missing.
		return info.LoadBytes();
	}

	/// <summary>
	/// Does nothing unless the name is listed in the platform group; otherwise cancels by the path
	/// "platform/filename", which affects only a queued task, not a running one.
	/// </summary>
	public void CancelLoadAssetBundle(string filename)
	{
		var info = GetResInfo(filename, BasePlatform.instance.PlatformString);
		if (null == info)
		{
			return;
		}

		var path = BasePlatform.instance.PlatformString + "/" + filename;
		Singleton<StreamingAssetsManager>.instance.CancelLoadAssetBundle(path);
	}

	/// <summary>
	/// Compares exact types, so Texture2D or GameObject fall through to the prefab list and only
	/// Texture gets the image extensions.
	/// </summary>
	static string[] GetResExtList<T>()
	{
		if (typeof(T) == typeof(Material))
		{
			return materialExt;
		}

		if (typeof(T) == typeof(AudioClip))
		{
			return soundExt;
		}

		if (typeof(T) == typeof(AnimationClip))
		{
			return animExt;
		}

		if (typeof(T) == typeof(Texture))
		{
			return textureExt;
		}

		return prefabExt;
	}
}

/// <summary>
/// Constructing any subclass stores it in instance, so the last one constructed is used, and one
/// must exist before AssetLoader or ResUtils read platform values.
/// </summary>
public abstract class BasePlatform
{
	static public BasePlatform instance;

	public abstract string PlatformString { get; }
	public abstract string StreamingAssetsPath { get; }

	public abstract bool isEditor { get; }
	public abstract bool isWin { get; }

	public abstract byte osType { get; }
	public abstract byte platform { get; }
	public abstract byte subPlatform { get; }

	static public string PersistStoragePath { get { return Application.persistentDataPath; } }
	static public string CacheStoragePath { get { return Application.temporaryCachePath; } }

	public BasePlatform()
	{
		instance = this;
	}

	public abstract string GetLocalUrl(string path);
}
public static class ResUtils
{
	static public string CommonGroupName { get { return "common"; } }
	/// <summary>
	/// Builds a new list on each access, platform group first and common second.
	/// </summary>
	static public List<string> ResourceGroup
	{
		get
		{
			List<string> result = new List<string>();
			result.Add(BasePlatform.instance.PlatformString);
			result.Add(ResUtils.CommonGroupName);
			return result;
		}
	}

	#region file operation



	static public byte[] LoadFromCacheDirect(string path)
	{
		return LoadFrom(Path.Combine(Singleton<StreamingAssetsManager>.instance.cacheUrl, path));
	}

	static public byte[] LoadFromStreamingAssets(string path)
	{
		return LoadFrom(Path.Combine(UnityEngine.Application.streamingAssetsPath, path));
	}

	/// <summary>
	/// Sizes the buffer to the stream length and fills it with a single Read call.
	/// </summary>
	static public byte[] LoadFrom(string path)
	{
		using (Stream stream = File.OpenRead(path))
		{
			var dataBuffer = new byte[stream.Length];
			stream.Read(dataBuffer, 0, (int)stream.Length);
			return dataBuffer;
		}
	}

	/// <summary>
	/// Creates missing directories under cacheUrl, then File.Create truncates any existing file
	/// before writing.
	/// </summary>
	static public void SaveToCache(string path, byte[] data)
	{
		var cachepath = Path.Combine(Singleton<StreamingAssetsManager>.instance.cacheUrl, path);
		var filepath = Path.GetDirectoryName(cachepath);
		if (!Directory.Exists(filepath))
		{
			Directory.CreateDirectory(filepath);
		}

		using (FileStream fs = File.Create(cachepath))
		{
			fs.Write(data, 0, data.Length);
		}
	}

	static public void SaveTo(string filepath, byte[] data)
	{
		var dirpath = Path.GetDirectoryName(filepath);
		if (!Directory.Exists(dirpath))
		{
			Directory.CreateDirectory(dirpath);
		}

		using (FileStream fs = File.Create(filepath))
		{
			fs.Write(data, 0, data.Length);
		}
	}
	#endregion

	#region 

	/// <summary>
	/// Caches by path including null results, so a missing resource is not re-queried until
	/// ClearResourceCache.
	/// </summary>
	static Dictionary<string, UnityEngine.Object> _allResources = new Dictionary<string, UnityEngine.Object>();
	static public T Load<T>(string path) where T : UnityEngine.Object
	{
		UnityEngine.Object o;
		if (_allResources.TryGetValue(path, out o))
		{
			return (T)o;
		}

		o = Resources.Load(path);
		_allResources[path] = o;
		return (T)o;
	}

	static public void ClearResourceCache()
	{
		_allResources.Clear();
	}

	#endregion

	#region AssetBundle


	/// <summary>
	/// UTF-8 bytes of "UnityFS", the prefix CheckOrigionAssetBundle compares against.
	/// </summary>
	static public byte[] AssetBundleHead = System.Text.Encoding.UTF8.GetBytes("UnityFS");

	/// <summary>
	/// XORs only the first min(1000, length) bytes, e.g. a 5000-byte array changes bytes 0 to 999;
	/// running it again with the same pwd restores the data.
	/// </summary>
	static public void Encrypt(byte[] bytes, byte pwd)
	{
		int cnt = Mathf.Min(1000, bytes.Length);
		for (int i = 0; i < cnt; i++)
		{
			bytes[i] ^= pwd;
		}
	}

	/// <summary>
	/// True only when data starts with every byte of AssetBundleHead; a buffer XORed with a nonzero
	/// pwd changes each of those bytes and fails the check.
	/// </summary>
	static public bool CheckOrigionAssetBundle(byte[] data)
	{
		if (data.Length < AssetBundleHead.Length)
		{
			return false;
		}

		for (int i = 0; i < AssetBundleHead.Length; i++)
		{
			if (data[i] != AssetBundleHead[i])
			{
				return false;
			}
		}

		return true;
	}
	#endregion
}

public class StreamingAssetsManager : Singleton<StreamingAssetsManager>
{
	/// <summary>
	/// Pending tasks wait here in FIFO order until UpdateFrameTask moves them into runningTask.
	/// </summary>
	LinkedList<ResMgr.FrameTask> frameTask = new LinkedList<ResMgr.FrameTask>();
	List<ResMgr.FrameTask> runningTask = new List<ResMgr.FrameTask>();
	/// <summary>
	/// Init sets this to 2; before Init it is 0 and no queued task ever starts.
	/// </summary>
	public int CocurrentTaskCount { get; private set; }
	public string cacheUrl { get; private set; }
	public string LocalUrl
	{
		get
		{
			return localUrl;
		}
	}
	public static string remoteUrl;
	string localUrl;
	Action onTaskFinish;
	int totalTaskCount = 0;
	int finishedTaskCount = 0;

	/// <summary>
	/// Handlers combine into one delegate that Update fires once when both queues are empty, which
	/// can be the very next Update if nothing is queued.
	/// </summary>
	public void WaitForTaskFinish(Action finish)
	{
		if (null != onTaskFinish)
		{
			onTaskFinish += finish;
			return;
		}

		onTaskFinish = finish;
	}

	public void Init(string appName)
	{
		localUrl = BasePlatform.instance.StreamingAssetsPath;
		cacheUrl = Path.Combine(BasePlatform.PersistStoragePath, "vercache_" + appName);
		CocurrentTaskCount = 2;
	}

	public void ResetLoadingProgress()
	{
		totalTaskCount = frameTask.Count + runningTask.Count;
		finishedTaskCount = 0;
	}

	public string GetLoadingProgressInString()
	{
		return string.Format("{0}/{1}", finishedTaskCount, totalTaskCount);
	}

	/// <summary>
	/// Example: 3 finished of 4 gives 0.75; with totalTaskCount 0 the float division yields NaN.
	/// </summary>
	public float GetLoadingProgress()
	{
		return (float)finishedTaskCount / totalTaskCount;
	}

	/// <summary>
	/// First fills runningTask from the queue head up to the limit, e.g. limit 2 with 5 queued
	/// starts 2, then updates each; on Finish the index stays put because RemoveAt shifts the next
	/// task into slot i.
	/// </summary>
	void UpdateFrameTask()
	{
		while (runningTask.Count < CocurrentTaskCount)
		{
			if (frameTask.Count <= 0)
			{
				break;
			}

			var t = frameTask.First.Value;
			frameTask.RemoveFirst();
			runningTask.Add(t);
		}


		for (int i = 0; i < runningTask.Count;)
		{
			var state = runningTask[i].Update();
			if (state == ResMgr.FrameState.Finish)
			{
				runningTask.RemoveAt(i);
				finishedTaskCount++;
			}
			else
			{
				i++;
			}
		}
	}

	public void Update()
	{
		UpdateFrameTask();

		if (null != verLocal)
		{
			verLocal.Update();
		}

		if (frameTask.Count == 0 && runningTask.Count == 0 && null != onTaskFinish)
		{
			// Cleared before invoking so a handler that calls WaitForTaskFinish registers for the
			// next batch rather than being wiped.
			var saveTask = onTaskFinish;
			onTaskFinish = null;
			saveTask();
		}
	}

	/// <summary>
	/// Drops queued and running tasks without calling their callbacks and resets progress to 0/0.
	/// </summary>
	public void ClearAllTask()
	{
		frameTask.Clear();
		runningTask.Clear();
		onTaskFinish = null;
		ResetLoadingProgress();
	}

	public void LoadAssetBundleFromFile(string path, string tag, Action<AssetBundle, string> onLoad, bool unload, bool useCache)
	{
		// Each enqueue also raises totalTaskCount, so the progress denominator grows as work is
		// added.
		frameTask.AddLast(new ResMgr.FrameTaskAssetBundle(path, tag, onLoad, unload, useCache));
		totalTaskCount++;
	}

	public void LoadBytesFromFile(string path, string tag, Action<byte[], string> onLoad, bool useCache)
	{
		frameTask.AddLast(new ResMgr.FrameTaskBytes(path, tag, onLoad, useCache));
		totalTaskCount++;
	}

	public void LoadTexture2DFromFile(string path, string tag, Action<Texture2D, string> onLoad, bool useCache)
	{
		frameTask.AddLast(new ResMgr.FrameTaskTexture2D(path, tag, onLoad, useCache));
		totalTaskCount++;
	}

	public void LoadStringFromFile(string path, string tag, Action<string, string> onLoad, bool useCache)
	{
		frameTask.AddLast(new ResMgr.FrameTaskString(path, tag, onLoad, useCache));
		totalTaskCount++;
	}

	public void LoadStringFromFile(string path, string tag, Action<string, string, string> onLoad, bool useCache)
	{
		frameTask.AddLast(new ResMgr.FrameTaskString(path, tag, onLoad, useCache));
		totalTaskCount++;
	}

	public void LoadFromRemote(string path, string tag, Action<HttpWWW, string> onLoad)
	{
		// The remote address is remoteUrl joined to path with "/".
		frameTask.AddLast(new ResMgr.FrameTaskDownload(remoteUrl + "/" + path, tag, onLoad));
		totalTaskCount++;
	}

	public void CancelLoadAssetBundle(string path)
	{
		foreach (var task in frameTask)
		{
			if (task.IsInstance<ResMgr.FrameTaskAssetBundle>() && task.Path.Equals(path))
			{
				// Only the first matching queued task is removed; the break is needed because
				// changing the LinkedList invalidates the foreach enumerator.
				frameTask.Remove(task);
				totalTaskCount--;
				break;
			}
		}
	}

	public ResMgr.LocalVersion verLocal { get; private set; }
	public ResMgr.RemoteVersion verRemote { get; private set; }

	public void BeginInitLocalOnly(Action<Exception> onInit)
	{
		verLocal = new ResMgr.LocalVersion();
		// After local init, in bundle mode, the "common/common" and "common/shader" bundles are
		// requested with no callback and unload false, even when e is non-null, before onInit
		// receives e.
		verLocal.BeginInit(e =>
		{
			if (AssetLoader.loadFromAssetBundle)
			{
				Singleton<AssetLoader>.instance.LoadAssetBundle("common/common", null, false);
				Singleton<AssetLoader>.instance.LoadAssetBundle("common/shader", null, false);
			}
			onInit(e);
		}, ResUtils.ResourceGroup);
	}

	public void BeginInitRemoteOnly(Action<Exception> onInit, bool continueIfUpdateResFailure)
	{
		// Without local version data this logs and returns without ever calling onInit.
		if (null == verLocal)
		{
			LogSystem<FrameworkLog>.Error("必须先执行BeginInitLocalOnly");
			return;
		}

		verRemote = new ResMgr.RemoteVersion();
		verRemote.BeginInit(onInit, ResUtils.ResourceGroup, continueIfUpdateResFailure);
	}

	/// <summary>
	/// Skips unknown groups with a log and entries named Thumbs.db, collecting every remaining
	/// entry flagged needupdate; needs verLocal set.
	/// </summary>
	public IEnumerable<ResMgr.VerResInfo> GetNeedDownloadRes(List<string> groupNames)
	{
		List<ResMgr.VerResInfo> needdownload = new List<ResMgr.VerResInfo>();
		foreach (var groupName in groupNames)
		{
			if (!verLocal.groups.ContainsKey(groupName))
			{
				LogSystem<FrameworkLog>.Error("指定的Group:" + groupName + " 不存在于版本库中");
				continue;
			}

			foreach (var res in verLocal.groups[groupName].listFiles.Values)
			{
				if (res.FileName == "Thumbs.db" || res.FileName == "thumbs.db")
				{
					continue;
				}

				if (res.needupdate)
				{
					needdownload.Add(res);
				}
			}
		}
		return needdownload;
	}
}

/// <summary>
/// Calls a method of the object held in obj by reflection, filling arguments from funcParams
/// matched by parameter name.
/// </summary>
public class CallFunc : ScriptAction
{
	[Serializable]
	public struct Param
	{
		public string dataType;
		public string name;
		public ScriptVariable variable;
	}

	public ScriptVariable obj;

	[ReadOnly]
	public string funcName;
	[InVisiable]
	public Param[] funcParams;

	protected override void RunImp()
	{
		if (null == obj.getValue())
		{
			return;
		}

		if (string.IsNullOrEmpty(funcName))
		{
			return;
		}

		// DeclaredOnly means methods inherited from a base type are not found.
		var func = obj.getValue().GetType().GetMethod(funcName, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);
		if (null == func)
		{
			LogError("");
			return;
		}

		// Parameters with no matching name, or whose variable is null, stay null; when several
		// entries share a name the last one wins.
		object[] paramValues = new object[func.GetParameters().Length];
		for (int i = 0; i < paramValues.Length; i++)
		{
			for (int j = 0; j < funcParams.Length; j++)
			{
				if (funcParams[j].name == func.GetParameters()[i].Name)
				{
					if (null != funcParams[j].variable)
					{
						paramValues[i] = funcParams[j].variable.getValue();
					}
				}
			}
		}
    
		func.Invoke(obj.getValue(), paramValues);
	}
}

public class OnAwakeFunc : ScriptAction
{
	public ScriptAction action;

	/// <summary>
	/// The bool test on a UnityEngine.Object is false for null or destroyed objects, so a missing
	/// action is skipped.
	/// </summary>
	protected void Awake()
	{
		if (action)
		{
			action.Run();
		}
	}
}

public class OnStartFunc : ScriptAction
{
	public ScriptAction action;
	protected void Start()
	{
		if (action)
		{
			action.Run();
		}
	}
}

public class OnPostStartFunc : ScriptAction
{
	public ScriptAction action;
	protected void Start()
	{
		if (action)
		{
			// Unlike OnStartFunc, the action is posted to MainLogic.Instance rather than run
			// inside Start.
			MainLogic.Instance.Post(() => action.Run());
		}
	}
}

public class OnEnableFunc : ScriptAction
{
	public ScriptAction action;
	protected void OnEnable()
	{
		if (action)
		{
			action.Run();
		}
	}
}

public class OnDisnableFunc : ScriptAction
{
	public ScriptAction action;
	protected void OnDisable()
	{
		if (action)
		{
			action.Run();
		}
	}
}

public class SetEnableFunc : ScriptAction
{
	public MonoBehaviour component;
	public bool active;

	/// <summary>
	/// Does nothing when component is null; otherwise sets its enabled flag to active.
	/// </summary>
	protected override void RunImp()
	{
		if (component != null)
		{
			component.enabled = active;
		}
	}
}

public class OnUpdateFunc : ScriptAction
{
	public ScriptAction action;
	/// <summary>
	/// Runs the action on every frame while this behaviour is enabled.
	/// </summary>
	protected void Update()
	{
		if (action)
		{
			action.Run();
		}
	}
}

/// <summary>
/// Runs EnableCallbacks or DisableCallbacks once in Awake for the component's current state, then
/// again each time Update sees that state change; component must be non-null.
/// </summary>
public class ComponentListener : ScriptAction
{
	public MonoBehaviour component;
	public ScriptAction[] EnableCallbacks;
	public ScriptAction[] DisableCallbacks;
	private bool componentEnabled;

	protected void Awake()
	{
		Callback();
	}

	protected void Update()
	{
		if (componentEnabled != component.enabled)
		{
			Callback();
		}
	}

	private void Callback()
	{
		componentEnabled = component.enabled;
		if (component.enabled)
		{
			foreach (var eFunc in EnableCallbacks)
			{
				eFunc.Run();
			}
		}
		else
		{
			foreach (var dFunc in DisableCallbacks)
			{
				dFunc.Run();
			}
		}
	}
}

public class ListIterator : ScriptAction
{
	[ReadOnly]
	public ScriptVariable listVariable;

	[ReadOnly]
	public ScriptVariable variable;

	public ScriptAction[] func;

	protected override void RunImp()
	{
		if (null == listVariable)
		{
			return;
		}

		// Values that are not lists are skipped without doing anything.
		var myListValue = listVariable.getValue() as IList;
		if (null == myListValue)
		{
			return;
		}

		if (null == variable)
		{
			return;
		}

		// Each item is stored in variable before the actions run in order, so variable is left
		// holding the last item.
		foreach (var item in myListValue)
		{
			variable.setValue(item);
			foreach (var f in func)
			{
				f.Run();
			}
		}
	}
}

public class DictionaryIterator : ScriptAction
{
	[ReadOnly]
	public ScriptVariable dicVariable;

	[ReadOnly]
	public ScriptVariable key;

	[ReadOnly]
	public ScriptVariable value;

	public ScriptAction[] func;

	protected override void RunImp()
	{
		if (null == dicVariable)
		{
			return;
		}

		// Only a value typed exactly as a generic Dictionary<,> is iterated; other dictionary
		// types are skipped.
		if (!dicVariable.getType().IsGenericType || dicVariable.getType().GetGenericTypeDefinition() != typeof(Dictionary<,>))
		{
			return;
		}

		if (null == key)
		{
			return;
		}

		if (null == value)
		{
			return;
		}

		var dictionaryValue = (IDictionary)dicVariable.getValue();
		foreach (DictionaryEntry it in dictionaryValue)
		{
			// Key and value are written before the actions run, so every action sees the current
			// entry.
			key.setValue(it.Key);
			value.setValue(it.Value);

			foreach (var f in func)
			{
				f.Run();
			}
		}
	}
}

public class ArrayIterator : ScriptAction
{
	[ReadOnly]
	public ScriptVariable arrayVariable;
	[ReadOnly]
	public ScriptVariable variable;
	public ScriptAction[] func;

	protected override void RunImp()
	{
		if (null == arrayVariable)
		{
			return;
		}

		// Checks the declared type reported by getType, not the runtime value, before iterating.
		if (!arrayVariable.getType().IsArray)
		{
			return;
		}

		if (null == variable)
		{
			return;
		}

		var arrayValue = arrayVariable.getValue() as IEnumerable;

		foreach (var item in arrayValue)
		{
			variable.setValue(item);
			foreach (var f in func)
			{
				f.Run();
			}
		}
	}
}

public class GetPacketData : ScriptAction
{
	public PacketVariable variable;
	public int callback;

	protected override void RunImp()
	{
	}
}

public class ScriptFunctionParam : MonoBehaviour
{
	[ReadOnly]
	public string dataType;
	[ReadOnly]
	public string paramName;

	[ReadOnly]
	public bool isOut;

	public ScriptVariable variable;
}
