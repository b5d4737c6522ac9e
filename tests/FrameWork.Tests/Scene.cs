using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The one scene that every test shares, built as the host builds it and started once.
/// </summary>
public static class Scene
{
	public static readonly string Root = Path.Combine(Path.GetTempPath(), "FrameWorkTests", Guid.NewGuid().ToString("N"));
	public static GameObject Main;
	public static GameServer.StandInServer Server = new GameServer.StandInServer();
	public static List<string> Errors = new List<string>();
	static bool started;

	static Scene()
	{
		Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		Application.persistentDataPath = Path.Combine(Root, "persistent");
		Application.temporaryCachePath = Path.Combine(Root, "cache");
		Application.logMessageReceived += (text, stack, type) =>
		{
			if (type == LogType.Error || type == LogType.Exception)
				Errors.Add(text);
		};
		MainApplication.AppName = "Tests";
		hcore.System.serverAddress = Server.Address;
		RemoteCallTests.BuildScene();
		MainApplication.OnPostStarted += () => started = true;
		Main = new GameObject("Main");
		Main.AddComponent<InitEngineOnLoad>();
		Main.AddComponent<MainApplication>();
		Main.AddComponent<AppStart>();
		Assert.True(RunUntil(() => started), "the app did not start");
	}

	/// <summary>After a test stopped the app: reconnect and run the start component again.</summary>
	public static void Restart()
	{
		hcore.System.Instance.Init("client");
		started = false;
		Main.AddComponent<AppStart>();
		Assert.True(RunUntil(() => started), "the app did not start again");
	}

	/// <summary>Builds the scene on first use.</summary>
	public static void Ensure()
	{
	}

	public static void Frames(int count)
	{
		Ensure();
		for (int i = 0; i < count; i++)
			StandInEngine.RunFrame();
	}

	public static bool RunUntil(Func<bool> done, int maxFrames = 3000)
	{
		for (int i = 0; i < maxFrames; i++)
		{
			if (done())
				return true;
			StandInEngine.RunFrame();
			System.Threading.Thread.Sleep(1);
		}
		return done();
	}

	/// <summary>The errors logged while action ran.</summary>
	public static List<string> ErrorsDuring(Action action)
	{
		Ensure();
		int before = Errors.Count;
		action();
		return Errors.GetRange(before, Errors.Count - before);
	}
}
