/*
 * Exercises DownloadManager against a LoopbackServer serving a fresh folder: byte downloads cached
 * on disk, image downloads kept as textures in memory and checked against a hash, downloads that
 * return a local path, the limit on concurrent downloads, sharing of one download, clearing, and
 * the saved cache index. All tests share the manager singleton, so its caches outlive each test;
 * unique folders and query strings keep urls apart where a real fetch must happen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using UnityEngine;
using Xunit;

public class DownloadTests
{
	static DownloadManager Downloads { get { return DownloadManager.instance; } }

	/// <summary>
	/// Writes each named file, holding "data of " plus its name, into a new folder under Scene.Root
	/// and serves that folder; the caller disposes the server.
	/// </summary>
	static LoopbackServer Serve(params string[] names)
	{
		string root = Path.Combine(Scene.Root, "web" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(root);
		foreach (string name in names)
			File.WriteAllText(Path.Combine(root, name), "data of " + name);
		Scene.Ensure();
		return new LoopbackServer(root);
	}

	[Fact]
	public void BytesArriveAreCachedAndServedFromTheCacheLater()
	{
		string url;
		var results = new List<string>();
		using (var server = Serve("file.bin"))
		{
			url = server.Url + "/file.bin";
			Downloads.DownloadBytes(url, (ok, bytes) => results.Add(ok + ":" + Encoding.UTF8.GetString(bytes)));
			Assert.True(Scene.RunUntil(() => results.Count == 1));
			// A successful download leaves the file at the name GenerateCacheFileName gives for
			// the url.
			Assert.True(File.Exists(Downloads.GenerateCacheFileName(url, false, ".data")));
			Scene.ErrorsDuring(() =>
			{
				// A missing file calls back with false and null bytes, recorded as "False:True".
				Downloads.DownloadBytes(server.Url + "/missing.bin", (ok, bytes) => results.Add(ok + ":" + (bytes == null)));
				Assert.True(Scene.RunUntil(() => results.Count == 2));
				// A callback that throws still finishes its download, so the url can be fetched again.
				bool thrown = false;
				Downloads.DownloadBytes(server.Url + "/file.bin?throw", (ok, bytes) => { thrown = true; throw new InvalidOperationException("callback"); });
				Assert.True(Scene.RunUntil(() => thrown));
				Downloads.DownloadBytes(server.Url + "/file.bin?throw", (ok, bytes) => thrown = false);
				Assert.True(Scene.RunUntil(() => !thrown));
			});
		}
		// The server is disposed now, so this third result can only come from the disk cache.
		Downloads.DownloadBytes(url, (ok, bytes) => results.Add(ok + ":" + Encoding.UTF8.GetString(bytes)));
		Assert.True(Scene.RunUntil(() => results.Count == 3));
		// An empty url fails at once: its result is present without running any frame.
		Downloads.DownloadBytes("", (ok, bytes) => results.Add(ok + ":" + (bytes == null)));
		Assert.Equal(new[] { "True:data of file.bin", "False:True", "True:data of file.bin", "False:True" }, results);
		// The same file in every run: folder 12 by the name's FNV-1a hash.
		Assert.Equal(BasePlatform.CacheStoragePath + "/data/12/YWE32pmaEo6cyigO-M6fCQ.data", Downloads.GenerateCacheFileName("http://cdn.test/file.bin", false, ".data"));
	}

	[Fact]
	public void ImagesAreKeptInMemoryAndAWrongHashDropsTheCachedFile()
	{
		DownloadManager.BrokenTexture = new Texture2D(1, 1);
		using (var server = Serve("a b.png"))
		{
			string url = server.Url + "/a b.png";
			Texture got = null;
			Downloads.DownloadImage(url, "", 0, t => got = t);
			Assert.True(Scene.RunUntil(() => got != null));
			// The texture's raw data is the served file's bytes unchanged.
			Assert.Equal("data of a b.png", Encoding.UTF8.GetString(((Texture2D)got).GetRawTextureData()));
			Texture again = null;
			Downloads.DownloadImage(url, "", 0, t => again = t);
			// The second request is answered from memory before any frame runs, with the same
			// texture and no new request to the server.
			Assert.Same(got, again);
			Assert.Equal(1, server.Requests);

			// The cache name is built from the url with the space percent-encoded and the image
			// flag set.
			string cached = Downloads.GenerateCacheFileName(url.Replace(" ", "%20"), true, ".img");
			Assert.True(File.Exists(cached));
			Downloads.ClearBy(url);
			Texture checkedAgain = null;
			Downloads.DownloadImage(url, "wrong", 0, t => checkedAgain = t, true);
			Assert.True(Scene.RunUntil(() => checkedAgain != null));
			Assert.NotSame(got, checkedAgain);
			// After ClearBy, the load with hash "wrong" gives a different texture and the cached
			// file is deleted.
			Assert.False(File.Exists(cached));

			Texture broken = null;
			Scene.ErrorsDuring(() =>
			{
				Downloads.DownloadImage(server.Url + "/none.png", "", 0, t => broken = t);
				Assert.True(Scene.RunUntil(() => broken != null));
			});
			// A failed image download hands back BrokenTexture rather than null.
			Assert.Same(DownloadManager.BrokenTexture, broken);

			Downloads.DelImageCache(url);
			Assert.False(File.Exists(cached));
			Texture fresh = null;
			Downloads.DownloadImage(url, "", 0, t => fresh = t);
			Assert.True(Scene.RunUntil(() => fresh != null));
			// DelImageCache removed the cached file, so this load reaches the server again, making
			// three requests in all.
			Assert.Equal(3, server.Requests);
		}
	}

	[Fact]
	public void LocalDownloadsGiveTheCachedPath()
	{
		using (var server = Serve("page.html"))
		{
			string path = null, failed = null;
			Downloads.DownloadLocal(server.Url + "/page.html", ".html", p => path = p);
			Assert.True(Scene.RunUntil(() => path != null));
			Assert.Equal("data of page.html", File.ReadAllText(path));
			Scene.ErrorsDuring(() =>
			{
				Downloads.DownloadLocal(server.Url + "/gone.html", ".html", p => failed = p);
				Assert.True(Scene.RunUntil(() => failed != null));
			});
			// A failed local download passes an empty string, not null, which is what lets the
			// wait above end.
			Assert.Equal("", failed);
		}
	}

	[Fact]
	public void AtMostFiveRunAtOnceAndRequestsForOneUrlShareADownload()
	{
		var names = new List<string>();
		for (int i = 0; i < 7; i++)
			names.Add("f" + i + ".bin");
		names.Add("shared.bin");
		using (var server = Serve(names.ToArray()))
		{
			// Each response waits 500, so the seven downloads overlap; the GUID query makes every
			// url new so none comes from cache, and the server saw at most five running at once.
			server.Delay = 500;
			int done = 0;
			for (int i = 0; i < 7; i++)
				Downloads.DownloadBytes(server.Url + "/" + names[i] + "?" + Guid.NewGuid().ToString("N"), (ok, b) => { if (ok) done++; });
			Assert.True(Scene.RunUntil(() => done == 7));
			Assert.Equal(5, server.MaxRunning);

			int before = server.Requests, shared = 0;
			string url = server.Url + "/shared.bin";
			Downloads.DownloadBytes(url, (ok, b) => shared++);
			Downloads.DownloadBytes(url, (ok, b) => shared++);
			Assert.True(Scene.RunUntil(() => shared == 2));
			// Two requests for one url made before it finished cost a single server request, and
			// both callbacks run.
			Assert.Equal(before + 1, server.Requests);
		}
	}

	[Fact]
	public void ClearingStopsDownloadsAndDropsCachedImagesAndFiles()
	{
		using (var server = Serve("x y.png", "keep.png"))
		{
			// Responses wait 300 so both downloads are still running when ClearAllWith is called.
			server.Delay = 300;
			bool cleared = false;
			Texture kept = null;
			Downloads.DownloadImage(server.Url + "/x y.png", "", 0, t => cleared = true);
			Downloads.DownloadImage(server.Url + "/keep.png", "", 0, t => kept = t);
			Downloads.ClearAllWith("x y");
			Assert.True(Scene.RunUntil(() => kept != null));
			Scene.Frames(30);
			// ClearAllWith stopped only the url containing "x y": keep.png finished, and the
			// cleared callback never ran in 30 more frames.
			Assert.False(cleared);

			server.Delay = 0;
			Texture second = null;
			Downloads.DownloadImage(server.Url + "/x y.png", "", 0, t => second = t);
			Downloads.ClearAll();
			long until = hcore.TimeUtility.currentTimeMillis + 300;
			Assert.True(Scene.RunUntil(() => hcore.TimeUtility.currentTimeMillis > until));
			// ClearAll right after the request stops it, so 300 ms later there is still no
			// texture.
			Assert.Null(second);
			Texture again = null;
			Downloads.DownloadImage(server.Url + "/keep.png", "", 0, t => again = t);
			Assert.True(Scene.RunUntil(() => again != null));
			// ClearAll also dropped the kept texture from memory, so a new one is created.
			Assert.NotSame(kept, again);
		}
		Downloads.ClearCacheStorageDirectory();
		Assert.Empty(Directory.GetFiles(BasePlatform.CacheStoragePath + "/image/", "*", SearchOption.AllDirectories));
	}

	[Fact]
	public void TheCacheIndexIsReadLazilyAndSavedWhenTheAppStops()
	{
		Scene.Ensure();
		// Setting the private _CacheFiles to null makes the manager read its index from the
		// "CacheFiles" pref again.
		typeof(DownloadManager).GetField("_CacheFiles", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Downloads, null);
		PlayerPrefs.SetString("CacheFiles", "{\"kept\":7}");
		string stale = BasePlatform.CacheStoragePath + "/data/1/stale.data";
		Directory.CreateDirectory(Path.GetDirectoryName(stale));
		File.WriteAllText(stale, "old");
		Downloads.ClearCacheStorageDirectory();
		Assert.False(File.Exists(stale));
		PlayerPrefs.SetString("CacheFiles", "");
		EventManager.DispatchEvent(new E_AppStoped());
		// Emptying the pref and dispatching E_AppStoped writes the in-memory index back, which
		// still holds the entry read from the pref before the directory was cleared.
		Assert.Equal("{\"kept\":7}", PlayerPrefs.GetString("CacheFiles", "none"));
	}
}
