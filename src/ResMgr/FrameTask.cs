using System;
using System.IO;
using System.Text;
using hcore;
using UnityEngine;

namespace ResMgr
{
	public enum FrameState
	{
		Running,
		Finish,
	}

	/// <summary>
	/// One queued load, run by StreamingAssetsManager a frame at a time: it reads group/file from
	/// the cache folder when useCache and a copy is there, else from the streaming-assets folder.
	/// </summary>
	public abstract class FrameTask
	{
		public string Path { get; private set; }
		protected string tag;
		private bool _useCache;
		private HttpWWW _www;

		protected FrameTask(string path, string tag, bool useCache)
		{
			Path = path;
			this.tag = tag;
			_useCache = useCache;
		}

		protected virtual string GetUrl()
		{
			var manager = Singleton<StreamingAssetsManager>.instance;
			string file = System.IO.Path.Combine(manager.cacheUrl, Path);
			if (!_useCache || !File.Exists(file))
			{
				file = System.IO.Path.Combine(manager.LocalUrl, Path);
			}
			return BasePlatform.instance.GetLocalUrl(file);
		}

		public FrameState Update()
		{
			if (_www == null)
			{
				_www = HttpWWW.CreateWWWMethod(GetUrl());
			}
			if (!_www.isDone)
			{
				return FrameState.Running;
			}
			if (_www.error != null)
			{
				LogSystem<FrameworkLog>.Error("load " + Path + " failed: " + _www.error);
			}
			OnDone(_www);
			return FrameState.Finish;
		}

		protected abstract void OnDone(HttpWWW www);
	}

	public class FrameTaskString : FrameTask
	{
		private Action<string, string> _onLoad;
		private Action<string, string, string> _onLoadWithError;

		public FrameTaskString(string path, string tag, Action<string, string> onLoad, bool useCache) : base(path, tag, useCache)
		{
			_onLoad = onLoad;
		}

		/// <summary>
		/// onLoad receives the text, the tag and the error (null on success).
		/// </summary>
		public FrameTaskString(string path, string tag, Action<string, string, string> onLoad, bool useCache) : base(path, tag, useCache)
		{
			_onLoadWithError = onLoad;
		}

		protected override void OnDone(HttpWWW www)
		{
			string text = www.error == null ? Encoding.UTF8.GetString(www.bytes) : "";
			if (_onLoad != null)
			{
				_onLoad(text, tag);
			}
			if (_onLoadWithError != null)
			{
				_onLoadWithError(text, tag, www.error);
			}
		}
	}

	public class FrameTaskBytes : FrameTask
	{
		private Action<byte[], string> _onLoad;

		public FrameTaskBytes(string path, string tag, Action<byte[], string> onLoad, bool useCache) : base(path, tag, useCache)
		{
			_onLoad = onLoad;
		}

		protected override void OnDone(HttpWWW www)
		{
			if (_onLoad != null)
			{
				_onLoad(www.error == null ? www.bytes : null, tag);
			}
		}
	}

	public class FrameTaskTexture2D : FrameTask
	{
		private Action<Texture2D, string> _onLoad;

		public FrameTaskTexture2D(string path, string tag, Action<Texture2D, string> onLoad, bool useCache) : base(path, tag, useCache)
		{
			_onLoad = onLoad;
		}

		protected override void OnDone(HttpWWW www)
		{
			Texture2D texture = null;
			if (www.error == null)
			{
				texture = new Texture2D(2, 2);
				www.LoadImageIntoTexture(texture);
			}
			if (_onLoad != null)
			{
				_onLoad(texture, tag);
			}
		}
	}

	/// <summary>
	/// The bundle is read as it is; with unload it is unloaded once onLoad has run.
	/// </summary>
	public class FrameTaskAssetBundle : FrameTask
	{
		private Action<AssetBundle, string> _onLoad;
		private bool _unload;

		public FrameTaskAssetBundle(string path, string tag, Action<AssetBundle, string> onLoad, bool unload, bool useCache) : base(path, tag, useCache)
		{
			_onLoad = onLoad;
			_unload = unload;
		}

		protected override void OnDone(HttpWWW www)
		{
			AssetBundle bundle = www.error == null ? AssetBundle.LoadFromMemory(www.bytes) : null;
			if (_onLoad != null)
			{
				_onLoad(bundle, tag);
			}
			if (_unload && bundle != null)
			{
				bundle.Unload(false);
			}
		}
	}

	/// <summary>
	/// Fetches a full URL and hands the finished request to onLoad, failed or not.
	/// </summary>
	public class FrameTaskDownload : FrameTask
	{
		private Action<HttpWWW, string> _onLoad;

		public FrameTaskDownload(string url, string tag, Action<HttpWWW, string> onLoad) : base(url, tag, false)
		{
			_onLoad = onLoad;
		}

		protected override string GetUrl()
		{
			return Path;
		}

		protected override void OnDone(HttpWWW www)
		{
			if (_onLoad != null)
			{
				_onLoad(www, tag);
			}
		}
	}
}
