// The host's part of the start, as the engine would do it: build the scene, run frames, quit.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		Application.persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
		Application.temporaryCachePath = Path.Combine(AppContext.BaseDirectory, "cache");
		// The resource server, when there is one, is a setting: never a fixed address.
		StreamingAssetsManager.remoteUrl = Environment.GetEnvironmentVariable("FRAMEWORK_REMOTE_URL");
		MainApplication.AppName = "Host";
		// The stand-in game server on this machine; the address is the core system's setting.
		var gameServer = new GameServer.StandInServer();
		hcore.System.serverAddress = gameServer.Address;

		bool postStarted = false;
		MainApplication.OnPostStarted += () => postStarted = true;

		var root = new GameObject("Main");
		root.AddComponent<InitEngineOnLoad>();
		root.AddComponent<MainApplication>();
		root.AddComponent<AppStart>();

		for (int frame = 0; frame < 3000 && !postStarted; frame++)
		{
			StandInEngine.RunFrame();
			System.Threading.Thread.Sleep(1);
		}
		for (int frame = 0; frame < 10; frame++)
		{
			StandInEngine.RunFrame();
		}
		Debug.Log("host: post-start " + (postStarted ? "ran" : "did not run") + ", constants " + VariableSystem.data.Count
			+ ", game server " + (hcore.System.Instance.Connected ? "connected" : "not connected") + ", frames " + Time.frameCount);
		StandInEngine.Quit();
		gameServer.Dispose();
	}
}
