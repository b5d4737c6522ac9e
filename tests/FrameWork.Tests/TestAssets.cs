/*
 * Builds throwaway streaming-assets folders for the tests and serves them over loopback HTTP.
 * Write puts each file under root/group and writes a verlist.txt listing, tab-separated, each
 * relative path, the base64 MD5 of its bytes on disk and its length. Folder merges the shipped
 * common .txt files with a test's overrides and adds two placeholder platform bundles. Use points
 * Application.streamingAssetsPath at a folder, starts the manager with a fresh cache name and
 * pumps frames until the local version is read and pending tasks finish.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;

/// <summary>
/// Streaming-assets folders made by the tests: each group's files and its version list.
/// </summary>
public static class TestAssets
{
	public static string Write(string root, string group, Dictionary<string, string> files)
	{
		Directory.CreateDirectory(Path.Combine(root, group));
		var list = new StringBuilder();
		foreach (var pair in files)
		{
			string path = Path.Combine(root, group, pair.Key);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, pair.Value);
			// Hashes the bytes read back from disk, so the MD5 and length match what WriteAllText
			// actually encoded.
			byte[] bytes = File.ReadAllBytes(path);
			list.Append(pair.Key + "\t" + Convert.ToBase64String(MD5.HashData(bytes)) + "\t" + bytes.Length + "\n");
		}
		File.WriteAllText(Path.Combine(root, group, "verlist.txt"), list.ToString());
		// Returns root unchanged so calls can be chained.
		return root;
	}

	/// <summary>The shipped tables and placeholder bundles, plus the given files.</summary>
	public static string Folder(Dictionary<string, string> common, Dictionary<string, string> platform = null)
	{
		string root = Path.Combine(Scene.Root, "assets" + Guid.NewGuid().ToString("N"));
		var shipped = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "common");
		var all = new Dictionary<string, string>();
		foreach (var file in Directory.GetFiles(shipped, "*.txt", SearchOption.AllDirectories))
		{
			string name = Path.GetRelativePath(shipped, file).Replace('\\', '/');
			// The shipped verlist.txt is left out because Write regenerates one for the merged
			// set.
			if (name != "verlist.txt")
				all[name] = File.ReadAllText(file);
		}
		foreach (var pair in common)
			all[pair.Key] = pair.Value;
		Write(root, "common", all);
		var bundles = new Dictionary<string, string> { { "common/common.data", "UnityFS\n" }, { "common/shader.data", "UnityFS\n" } };
		if (platform != null)
			foreach (var pair in platform)
				bundles[pair.Key] = pair.Value;
		Write(root, BasePlatform.instance.PlatformString, bundles);
		return root;
	}

	/// <summary>Points the app at the folder with a fresh cache and reads its local version.</summary>
	public static void Use(string folder)
	{
		Scene.Ensure();
		Application.streamingAssetsPath = folder;
		// A new cache name each call keeps files cached by an earlier test from being used.
		Singleton<StreamingAssetsManager>.instance.Init("test" + Guid.NewGuid().ToString("N"));
		bool done = false;
		Singleton<StreamingAssetsManager>.instance.BeginInitLocalOnly(e => done = true);
		bool idle = false;
		// The two waits run in order: first the local version read, then any preload tasks it
		// started. Either one throws TimeoutException if frames run out.
		if (!Scene.RunUntil(() => done))
			throw new TimeoutException("local version not read");
		Singleton<StreamingAssetsManager>.instance.WaitForTaskFinish(() => idle = true);
		if (!Scene.RunUntil(() => idle))
			throw new TimeoutException("preloads not done");
	}
}

/// <summary>
/// A file server on this machine's loopback address, started by a test.
/// </summary>
public sealed class LoopbackServer : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	public readonly string Root;
	public readonly string Url;
	public int Requests;
	public int Delay;
	/// <summary>
	/// In-flight answers; MaxRunning records the peak. running drops right after the Delay sleep,
	/// so the peak counts overlapping sleeps, not file writes.
	/// </summary>
	int running;
	public int MaxRunning;

	public LoopbackServer(string root)
	{
		Root = root;
		// Binds port 0 to get a free port, then releases it for HttpListener to take.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Url = "http://127.0.0.1:" + port;
		listener.Prefixes.Add(Url + "/");
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			// GetContext throws once Dispose stops the listener, which ends this loop and its
			// thread.
			try { context = listener.GetContext(); }
			catch (Exception) { return; }
			Interlocked.Increment(ref Requests);
			// Each request gets its own thread, so with a Delay set, requests overlap.
			new Thread(() => Answer(context)) { IsBackground = true }.Start();
		}
	}

	void Answer(HttpListenerContext context)
	{
		int now = Interlocked.Increment(ref running);
		lock (listener)
			MaxRunning = Math.Max(MaxRunning, now);
		Thread.Sleep(Delay);
		Interlocked.Decrement(ref running);
		// The unescaped URL path is joined under Root; a missing file gets an empty 404.
		string path = Path.Combine(Root, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
		try
		{
			if (File.Exists(path))
			{
				byte[] bytes = File.ReadAllBytes(path);
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			else
			{
				context.Response.StatusCode = 404;
			}
			context.Response.Close();
		}
		catch (Exception)
		{
		}
	}

	public void Dispose()
	{
		listener.Stop();
		listener.Close();
	}
}
