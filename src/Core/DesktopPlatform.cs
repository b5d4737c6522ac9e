using System;
using UnityEngine;

/// <summary>
/// The platform of this desktop build: streaming assets from the engine's folder, local files as
/// file:// URLs.
/// </summary>
public class DesktopPlatform : BasePlatform
{
	[InitOnLoad]
	static void CreatePlatform()
	{
		new DesktopPlatform();
	}

	public override string PlatformString { get { return "standalone"; } }
	public override string StreamingAssetsPath { get { return Application.streamingAssetsPath; } }

	public override bool isEditor { get { return false; } }
	public override bool isWin { get { return OperatingSystem.IsWindows(); } }

	public override byte osType { get { return 0; } }
	public override byte platform { get { return 0; } }
	public override byte subPlatform { get { return 0; } }

	public override string GetLocalUrl(string path)
	{
		return new Uri(System.IO.Path.GetFullPath(path)).AbsoluteUri;
	}
}
