/*
 * Tests resource loading through the AssetLoader and StreamingAssetsManager singletons over asset
 * folders that TestAssets builds and selects: local text, bytes, textures, bundles and assets, the
 * editor route, a remote version fetched and cached, the manager's task queue, and the ResUtils
 * helpers. TestAssets.Use makes a folder the current version, so each test selects its own before
 * loading; bundle files are text beginning "UnityFS" whose next line is the asset name the loaded
 * bundle and texture report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

public class ResourceTests
{
	static StreamingAssetsManager Manager { get { return Singleton<StreamingAssetsManager>.instance; } }
	static AssetLoader Loader { get { return Singleton<AssetLoader>.instance; } }

	static string LocalFolder()
	{
		// Plain files go in the first dictionary, bundle files in the second.
		return TestAssets.Folder(
			new Dictionary<string, string> { { "Texts/hello.txt", "hello" }, { "Bin/data.bin", "\u0001\u0002" } },
			new Dictionary<string, string>
			{
				{ "ui/icon.data", "UnityFS\nassets/game/bundle/ui/icon.png" },
				{ "prefabs/box.data", "UnityFS\nassets/game/bundle/prefabs/box.prefab" },
				{ "ui/empty.data", "UnityFS\nassets/game/bundle/ui/other.png" },
			});
	}

	[Fact]
	public void TheLocalVersionServesTextBytesTexturesAndAssets()
	{
		TestAssets.Use(LocalFolder());
		// Text is named without its extension, bytes with it; both loads return at once.
		Assert.Equal("hello", Loader.LoadString("Texts/hello"));
		Assert.Equal(new byte[] { 1, 2 }, Loader.LoadBytes("Bin/data.bin"));
		string text = null;
		byte[] bytes = null;
		Texture2D texture = null;
		AssetBundle bundle = null;
		var boxes = new List<GameObject>();
		Loader.LoadString("Texts/hello", (t, tag) => text = t);
		Loader.LoadBytes("Bin/data.bin", (b, tag) => bytes = b);
		Loader.LoadTexture("ui/icon", t => texture = t);
		Loader.LoadAssetBundle("prefabs/box", (b, tag) => bundle = b, false);
		Manager.ResetLoadingProgress();
		Loader.LoadAsset<GameObject>("prefabs/box", g => boxes.Add(g));
		Loader.LoadAsset<GameObject>("prefabs/box", g => boxes.Add(g));
		// The six requests so far stand as five queued tasks, none finished.
		Assert.Equal("0/5", Manager.GetLoadingProgressInString());
		Assert.True(Scene.RunUntil(() => boxes.Count == 2 && texture != null && text != null && bytes != null && bundle != null));
		Assert.Equal("hello", text);
		Assert.Equal(new byte[] { 1, 2 }, bytes);
		Assert.Equal("assets/game/bundle/ui/icon.png", texture.name);
		Assert.Equal(new[] { "assets/game/bundle/prefabs/box.prefab" }, bundle.GetAllAssetNames());
		Assert.Same(boxes[0], boxes[1]);
		Loader.LoadAsset<GameObject>("prefabs/box", g => boxes.Add(g));
		// Repeated loads of one asset give the same GameObject, and once loaded the third comes
		// back before any frame runs, with progress complete.
		Assert.Same(boxes[0], boxes[2]);
		Assert.Equal("5/5", Manager.GetLoadingProgressInString());
		Assert.Equal(1f, Manager.GetLoadingProgress());

		GameObject missing = boxes[0];
		var errors = Scene.ErrorsDuring(() =>
		{
			Assert.Equal("", Loader.LoadString("Texts/none"));
			Assert.Null(Loader.LoadBytes("Bin/none"));
			Loader.LoadAsset<GameObject>("prefabs/none", g => missing = g);
		});
		Assert.Null(missing);
		// Each missing file logs one error: an empty string for text, null for bytes, and a null
		// asset, which replaces the preset boxes[0].
		Assert.Equal(3, errors.Count);
		bool noTexture = false;
		// ui/empty holds other.png rather than icon.png, so the texture load gives null.
		Loader.LoadTexture("ui/empty", t => noTexture = t == null);
		Assert.True(Scene.RunUntil(() => noTexture));

		// Without the common and shader bundles the local version is still read, and both are
		// reported.
		string bare = TestAssets.Write(Path.Combine(Scene.Root, "bare" + Guid.NewGuid().ToString("N")), "common", new Dictionary<string, string> { { "Texts/hello.txt", "hello" } });
		TestAssets.Write(bare, BasePlatform.instance.PlatformString, new Dictionary<string, string>());
		Assert.Equal(2, Scene.ErrorsDuring(() => TestAssets.Use(bare)).Count);
		Assert.Equal("hello", Loader.LoadString("Texts/hello"));
	}

	[Fact]
	public void TheEditorPathAsksTheAssetDatabase()
	{
		Scene.Ensure();
		var asked = new List<string>();
		// With isPlaying false, loads go to LoadAssetFunc, given the full project path and the
		// asset type.
		AssetLoader.LoadAssetFunc = (path, type) => { asked.Add(path); return new TextAsset("from " + type.Name); };
		Application.isPlaying = false;
		try
		{
			Assert.Equal("from TextAsset", Loader.LoadString("Texts/editor"));
		}
		finally
		{
			// Restored in finally so a failing assertion cannot leave the editor route on for
			// later tests.
			Application.isPlaying = true;
			AssetLoader.LoadAssetFunc = null;
		}
		// The path asked for is "Assets/Game/Bundle/", the name and ".txt".
		Assert.Equal(new[] { "Assets/Game/Bundle/Texts/editor.txt" }, asked);
	}

	[Fact]
	public void ARemoteChangeIsMarkedFetchedAndCached()
	{
		TestAssets.Use(LocalFolder());
		string remote = Path.Combine(Scene.Root, "remote" + Guid.NewGuid().ToString("N"));
		// The remote common version changes hello.txt, adds new.txt and leaves data.bin as it was.
		TestAssets.Write(remote, "common", new Dictionary<string, string> { { "Texts/hello.txt", "hello again" }, { "Texts/new.txt", "new" }, { "Bin/data.bin", "\u0001\u0002" } });
		TestAssets.Write(remote, BasePlatform.instance.PlatformString, new Dictionary<string, string>());
		using (var server = new LoopbackServer(remote))
		{
			StreamingAssetsManager.remoteUrl = server.Url;
			// A non-null sentinel, since success is reported by passing null.
			Exception result = new Exception("not called");
			Manager.BeginInitRemoteOnly(e => result = e, false);
			Assert.True(Scene.RunUntil(() => result == null || result.Message != "not called"));
			Assert.Null(result);
			Assert.True(Loader.IsResChanged("Texts/hello.txt", "common"));
			Assert.False(Loader.IsResChanged("Bin/data.bin", "common"));
			var names = Manager.GetNeedDownloadRes(new List<string> { "common" }).Select(r => r.FileName).OrderBy(n => n);
			// Only the changed and the new file need downloading.
			Assert.Equal(new[] { "Texts/hello.txt", "Texts/new.txt" }, names);

			string text = null;
			Loader.LoadString("Texts/hello", (t, tag) => text = t);
			Assert.True(Scene.RunUntil(() => text != null));
			Assert.Equal("hello again", text);
			Assert.Equal("new", Loader.LoadString("Texts/new"));
			Assert.False(Loader.IsResChanged("Texts/hello.txt", "common"));
			Assert.Equal("hello again", File.ReadAllText(Path.Combine(Manager.cacheUrl, "common", "Texts/hello.txt")));
			// After the load the changed file and a version list naming new.txt are in the cache,
			// and the file is no longer marked changed.
			Assert.Contains("Texts/new.txt", File.ReadAllText(Path.Combine(Manager.cacheUrl, "common", "verlist.txt")));
		}

		// remoteUrl still names the server's port, closed now.
		foreach (bool keepGoing in new[] { true, false })
		{
			bool called = false;
			Exception failure = null;
			Scene.ErrorsDuring(() =>
			{
				Manager.BeginInitRemoteOnly(e => { called = true; failure = e; }, keepGoing);
				Assert.True(Scene.RunUntil(() => called));
			});
			// With keepGoing true the failure is passed as null; otherwise the exception arrives.
			Assert.Equal(keepGoing, failure == null);
		}
		StreamingAssetsManager.remoteUrl = null;
	}

	[Fact]
	public void TheTaskQueueRunsTwoAtOnceCountsProgressAndCancels()
	{
		TestAssets.Use(LocalFolder());
		string platform = BasePlatform.instance.PlatformString;
		var loaded = new List<string>();
		Manager.ResetLoadingProgress();
		Assert.Equal("0/0", Manager.GetLoadingProgressInString());
		foreach (string name in new[] { "ui/icon.data", "prefabs/box.data", "common/common.data" })
			Manager.LoadAssetBundleFromFile(platform + "/" + name, name, (b, tag) => loaded.Add(tag), true, true);
		// One Update runs before the cancels below.
		Manager.Update();
		Manager.CancelLoadAssetBundle(platform + "/common/common.data");
		Loader.CancelLoadAssetBundle("prefabs/box.data");
		bool finished = false;
		// WaitForTaskFinish calls back once the queue is done.
		Manager.WaitForTaskFinish(() => finished = true);
		Assert.True(Scene.RunUntil(() => finished));
		// The common bundle, cancelled by its full path, never loads; the box, cancelled through
		// the loader by its short name, still does, and progress counts only the two that ran.
		Assert.Equal(new[] { "prefabs/box.data", "ui/icon.data" }, loaded.OrderBy(n => n));
		Assert.Equal("2/2", Manager.GetLoadingProgressInString());

		Manager.LoadStringFromFile("common/Texts/hello.txt", "dropped", (t, tag) => loaded.Add(tag), true);
		Manager.ClearAllTask();
		Scene.Frames(5);
		// ClearAllTask drops the queued load before it runs and resets progress to 0/0.
		Assert.DoesNotContain("dropped", loaded);
		Assert.Equal("0/0", Manager.GetLoadingProgressInString());
	}

	[Fact]
	public void ResUtilsSavesLoadsCachesAndChecksBundles()
	{
		TestAssets.Use(LocalFolder());
		ResUtils.SaveToCache("deep/dir/file.bin", new byte[] { 5, 6 });
		// SaveToCache creates the nested folders; both save and load pairs round-trip the bytes.
		Assert.Equal(new byte[] { 5, 6 }, ResUtils.LoadFromCacheDirect("deep/dir/file.bin"));
		string path = Path.Combine(Scene.Root, "saved", "x.bin");
		ResUtils.SaveTo(path, new byte[] { 7 });
		Assert.Equal(new byte[] { 7 }, ResUtils.LoadFrom(path));
		Assert.Equal(Encoding.UTF8.GetBytes("hello"), ResUtils.LoadFromStreamingAssets("common/Texts/hello.txt"));

		UnityEngine.Resources.path = Path.Combine(Scene.Root, "resources");
		Directory.CreateDirectory(UnityEngine.Resources.path);
		File.WriteAllText(Path.Combine(UnityEngine.Resources.path, "greeting.txt"), "hi");
		var first = ResUtils.Load<TextAsset>("greeting");
		Assert.Equal("hi", first.text);
		File.WriteAllText(Path.Combine(UnityEngine.Resources.path, "greeting.txt"), "changed");
		// Load keeps loaded resources by name: the edited file is not read again until
		// ClearResourceCache.
		Assert.Same(first, ResUtils.Load<TextAsset>("greeting"));
		ResUtils.ClearResourceCache();
		Assert.Equal("changed", ResUtils.Load<TextAsset>("greeting").text);
		Assert.Null(ResUtils.Load<TextAsset>("absent"));

		byte[] data = Enumerable.Range(0, 1500).Select(i => (byte)i).ToArray();
		byte[] copy = (byte[])data.Clone();
		ResUtils.Encrypt(copy, 0x5a);
		Assert.NotEqual(data[10], copy[10]);
		// Encrypt works in place and alters only a leading part of the buffer: byte 10 changes,
		// byte 1200 does not; applying it again with the same key restores the data.
		Assert.Equal(data[1200], copy[1200]);
		ResUtils.Encrypt(copy, 0x5a);
		Assert.Equal(data, copy);
		Assert.True(ResUtils.CheckOrigionAssetBundle(Encoding.UTF8.GetBytes("UnityFS rest")));
		Assert.False(ResUtils.CheckOrigionAssetBundle(Encoding.UTF8.GetBytes("Unity")));
		// Only bytes starting with "UnityFS" count as a bundle; the shorter "Unity" does not.
		Assert.False(ResUtils.CheckOrigionAssetBundle(Encoding.UTF8.GetBytes("NotABundle")));
	}

	[Fact]
	public void TheStartLoadedTheFrameworkTablesThroughTheVersionList()
	{
		Scene.Ensure();
		// Starting the scene loaded three framework tables into VariableSystem.data.
		Assert.Equal(3, VariableSystem.data.Count);
	}
}
