using System;
using UnityEngine;
using hcore;

/// <summary>
/// The start component of the scene: reads the local resource version, the remote one where
/// StreamingAssetsManager.remoteUrl is set, loads the tables and then starts the app.
/// </summary>
public class AppStart : MonoBehaviour
{
	protected void Start()
	{
		// Once the game server connection is up, the scene's proxies and servlets get theirs.
		if (hcore.System.Instance.Connected)
		{
			if (ProxyVariable.CreateProxysCallback != null)
				ProxyVariable.CreateProxysCallback(hcore.System.Instance.CreateProxy);
			if (ServletVariable.CreateStubsCallback != null)
				ServletVariable.CreateStubsCallback(hcore.System.Instance.CreateStub);
		}
		StreamingAssetsManager assets = Singleton<StreamingAssetsManager>.instance;
		assets.BeginInitLocalOnly((e) =>
		{
			LogFailure(e);
			if (string.IsNullOrEmpty(StreamingAssetsManager.remoteUrl))
			{
				LoadTables();
				return;
			}
			assets.BeginInitRemoteOnly((remoteError) =>
			{
				LogFailure(remoteError);
				LoadTables();
			}, true);
		});
	}

	private static void LogFailure(Exception e)
	{
		if (e != null)
		{
			LogSystem<FrameworkLog>.Error("resource version: {0}", e.Message);
		}
	}

	private static void LoadTables()
	{
		TableManager.Init(() => MainApplication.Instance.StartApp());
	}
}
