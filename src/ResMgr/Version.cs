using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using hcore;
using UnityEngine;

namespace ResMgr
{
	/// <summary>
	/// One file of a group's version list. An entry that needs update is fetched from the remote
	/// folder and kept in the cache; otherwise it is read from the cache copy, else from streaming
	/// assets.
	/// </summary>
	public class VerResInfo
	{
		public string GroupName { get; private set; }
		public string FileName { get; private set; }
		public string hash;
		public long size;
		public string remoteHash;
		public bool needupdate;

		public VerResInfo(string groupName, string fileName, string hash, long size)
		{
			GroupName = groupName;
			FileName = fileName;
			this.hash = hash;
			this.size = size;
		}

		public string Path
		{
			get { return GroupName + "/" + FileName; }
		}

		private StreamingAssetsManager Manager
		{
			get { return Singleton<StreamingAssetsManager>.instance; }
		}

		/// <summary>
		/// Keeps a fetched copy in the cache and records it in the cached version list.
		/// </summary>
		private byte[] OnFetched(HttpWWW www)
		{
			if (www.error != null)
			{
				LogSystem<FrameworkLog>.Error("update " + Path + " failed: " + www.error);
				return null;
			}
			ResUtils.SaveToCache(Path, www.bytes);
			hash = remoteHash;
			size = www.bytes.Length;
			needupdate = false;
			Manager.verLocal.groups[GroupName].SaveToCache();
			return www.bytes;
		}

		private void BeginFetch(Action<byte[]> onFetched)
		{
			Manager.LoadFromRemote(Path, FileName, (www, tag) => onFetched(OnFetched(www)));
		}

		public void BeginLoadString(Action<string, string> onLoad)
		{
			if (needupdate)
			{
				BeginFetch(bytes => onLoad(bytes == null ? "" : Encoding.UTF8.GetString(bytes), FileName));
				return;
			}
			Manager.LoadStringFromFile(Path, FileName, onLoad, true);
		}

		public void BeginLoadBytes(Action<byte[], string> onLoad)
		{
			if (needupdate)
			{
				BeginFetch(bytes => onLoad(bytes, FileName));
				return;
			}
			Manager.LoadBytesFromFile(Path, FileName, onLoad, true);
		}

		public void BeginLoadAssetBundle(Action<AssetBundle, string> onLoad, bool unload)
		{
			if (needupdate)
			{
				BeginFetch(bytes =>
				{
					AssetBundle bundle = bytes == null ? null : AssetBundle.LoadFromMemory(bytes);
					if (onLoad != null)
					{
						onLoad(bundle, FileName);
					}
					if (unload && bundle != null)
					{
						bundle.Unload(false);
					}
				});
				return;
			}
			Manager.LoadAssetBundleFromFile(Path, FileName, onLoad, unload, true);
		}

		public string LoadString()
		{
			byte[] bytes = LoadBytes();
			return bytes == null ? "" : Encoding.UTF8.GetString(bytes);
		}

		/// <summary>
		/// At once: an entry that needs update waits for its fetch.
		/// </summary>
		public byte[] LoadBytes()
		{
			if (needupdate)
			{
				HttpWWW www = HttpWWW.CreateWWWMethod(StreamingAssetsManager.remoteUrl + "/" + Path);
				while (!www.isDone)
				{
					Thread.Sleep(1);
				}
				return OnFetched(www);
			}
			try
			{
				if (System.IO.File.Exists(System.IO.Path.Combine(Manager.cacheUrl, Path)))
				{
					return ResUtils.LoadFromCacheDirect(Path);
				}
				return ResUtils.LoadFrom(System.IO.Path.Combine(Manager.LocalUrl, Path));
			}
			catch (Exception e)
			{
				LogSystem<FrameworkLog>.Error("load " + Path + " failed: " + e.Message);
				return null;
			}
		}
	}

	/// <summary>
	/// A group's version list: one line a file, its name, hash and size separated by tabs.
	/// </summary>
	public class VerGroupInfo
	{
		public const string ListFileName = "verlist.txt";

		public string groupName;
		public Dictionary<string, VerResInfo> listFiles = new Dictionary<string, VerResInfo>();

		public VerGroupInfo(string groupName, string text)
		{
			this.groupName = groupName;
			foreach (string line in text.Split('\n'))
			{
				string[] parts = line.TrimEnd('\r').Split('\t');
				if (parts.Length >= 3)
				{
					listFiles[parts[0]] = new VerResInfo(groupName, parts[0], parts[1], long.Parse(parts[2]));
				}
			}
		}

		public VerResInfo GetResInfo(string name)
		{
			VerResInfo info;
			listFiles.TryGetValue(name, out info);
			return info;
		}

		/// <summary>
		/// Writes the entries this machine holds into the cache folder's copy of the list.
		/// </summary>
		public void SaveToCache()
		{
			var text = new StringBuilder();
			foreach (VerResInfo info in listFiles.Values)
			{
				if (!string.IsNullOrEmpty(info.hash))
				{
					text.Append(info.FileName).Append('\t').Append(info.hash).Append('\t').Append(info.size).Append('\n');
				}
			}
			ResUtils.SaveToCache(groupName + "/" + ListFileName, Encoding.UTF8.GetBytes(text.ToString()));
		}
	}

	/// <summary>
	/// The version lists of this machine, read from the cache folder where a copy is there, else from
	/// streaming assets.
	/// </summary>
	public class LocalVersion
	{
		public Dictionary<string, VerGroupInfo> groups = new Dictionary<string, VerGroupInfo>();
		private Action<Exception> _onInit;
		private Exception _error;
		private int _waiting;

		public void BeginInit(Action<Exception> onInit, List<string> groupNames)
		{
			_onInit = onInit;
			_waiting = groupNames.Count;
			foreach (string groupName in groupNames)
			{
				string name = groupName;
				Singleton<StreamingAssetsManager>.instance.LoadStringFromFile(name + "/" + VerGroupInfo.ListFileName, name, (text, tag, error) =>
				{
					if (error != null)
					{
						if (_error == null)
							_error = new Exception("version list of " + name + " not read: " + error);
					}
					else
					{
						groups[name] = new VerGroupInfo(name, text);
					}
					_waiting--;
				}, true);
			}
		}

		/// <summary>
		/// Reports the end of BeginInit once every list has been read.
		/// </summary>
		public void Update()
		{
			if (_onInit != null && _waiting == 0)
			{
				var onInit = _onInit;
				_onInit = null;
				onInit(_error);
			}
		}
	}

	/// <summary>
	/// Compares the remote version lists with the local ones and marks what changed.
	/// </summary>
	public class RemoteVersion
	{
		public Dictionary<string, VerGroupInfo> groups = new Dictionary<string, VerGroupInfo>();

		public void BeginInit(Action<Exception> onInit, List<string> groupNames, bool continueIfUpdateResFailure)
		{
			var manager = Singleton<StreamingAssetsManager>.instance;
			int waiting = groupNames.Count;
			Exception failure = null;
			foreach (string groupName in groupNames)
			{
				string name = groupName;
				manager.LoadFromRemote(name + "/" + VerGroupInfo.ListFileName, name, (www, tag) =>
				{
					if (www.error != null)
					{
						if (failure == null)
							failure = new Exception("remote version list of " + name + " not read: " + www.error);
					}
					else
					{
						groups[name] = new VerGroupInfo(name, Encoding.UTF8.GetString(www.bytes));
						MarkChanged(manager.verLocal, groups[name]);
					}
					if (--waiting == 0)
					{
						onInit(continueIfUpdateResFailure ? null : failure);
					}
				});
			}
		}

		private static void MarkChanged(LocalVersion local, VerGroupInfo remote)
		{
			VerGroupInfo group;
			if (!local.groups.TryGetValue(remote.groupName, out group))
			{
				group = local.groups[remote.groupName] = new VerGroupInfo(remote.groupName, "");
			}
			foreach (VerResInfo remoteInfo in remote.listFiles.Values)
			{
				VerResInfo info = group.GetResInfo(remoteInfo.FileName);
				if (info == null)
				{
					info = group.listFiles[remoteInfo.FileName] = new VerResInfo(remote.groupName, remoteInfo.FileName, null, 0);
				}
				if (info.hash != remoteInfo.hash)
				{
					info.remoteHash = remoteInfo.hash;
					info.needupdate = true;
				}
			}
		}
	}
}
