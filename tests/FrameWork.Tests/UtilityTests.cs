/*
 * Tests the geometry, time, string, collection, display, logging and encryption helpers. Area
 * filters measure in the XZ plane; Transformf directions use 0 along +x and pi/2 along +z, and
 * Euler yaw y maps to pi/2 minus y in radians, wrapped into [0, 2pi). Time tests set a fixed local
 * zone in the static constructor so formatted strings do not depend on the machine. The Display
 * and FileLog tests change static state and set some of it back before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Xunit;

public class UtilityTests
{
	static readonly float Pi = (float)Math.PI;

	static UtilityTests()
	{
		// Clearing cached data makes TimeZoneInfo.Local re-read the zone after the environment
		// variable changes.
		Environment.SetEnvironmentVariable("TZ", "Asia/Shanghai");
		TimeZoneInfo.ClearCachedData();
	}

	[Fact]
	public void CircleAndRingMeasureInTheHorizontalPlane()
	{
		var circle = new AreaFilter_Circle(new Vector3(0, 0, 0), 5);
		// Height is ignored: (3, 100, 4) is exactly 5 across the plane and counts as inside. 3.1
		// and 4 give about 5.06, which is outside.
		Assert.True(circle.filter(new Vector3(3, 100, 4)));
		Assert.False(circle.filter(new Vector3(3.1f, 0, 4)));
		var ring = new AreaFilter_Ring(new Vector3(0, 0, 0), 2, 5);
		// The inner radius is inclusive: 2 is inside, 1 is too close and 6 is past the outer
		// radius.
		Assert.True(ring.filter(new Vector3(0, 0, 2)));
		Assert.False(ring.filter(new Vector3(1, 0, 0)));
		Assert.False(ring.filter(new Vector3(6, 0, 0)));
	}

	[Fact]
	public void SectorsTestTheDirectionAlsoAcrossZero()
	{
		var sector = new AreaFilter_Sector(new Vector3(0, 0, 0), 10, 0.5f, 1.5f);
		// (1,0,1) lies between 0.5 and 1.5 by the same direction convention; (1,0,0) lies at 0,
		// outside.
		Assert.True(sector.filter(new Vector3(1, 0, 1)));
		Assert.False(sector.filter(new Vector3(1, 0, 0)));
		var across = new AreaFilter_Sector();
		across.load(new Vector3(0, 0, 0), 10, 0, 90);
		// The range passed to load spans the zero direction, so points just either side of +x are
		// inside. The opposite side and points past radius 10 are not.
		Assert.True(across.filter(new Vector3(1, 0, 0.5f)));
		Assert.True(across.filter(new Vector3(1, 0, -0.5f)));
		Assert.False(across.filter(new Vector3(-1, 0, 0)));
		Assert.False(across.filter(new Vector3(20, 0, 0)));
	}

	[Fact]
	public void RaysAcceptPointsAlongTheSegmentWithinScope()
	{
		var ray = new AreaFilter_Ray(new Vector3(0, 0, 0), new Vector3(10, 0, 0), 1);
		Assert.True(ray.filter(new Vector3(5, 0, 0.5f)));
		// The last argument is the allowed sideways distance: 0.5 off the segment passes and 2
		// does not. Points past either end fail even on the line.
		Assert.False(ray.filter(new Vector3(5, 0, 2)));
		Assert.False(ray.filter(new Vector3(-1, 0, 0)));
		Assert.False(ray.filter(new Vector3(11, 0, 0)));
		// Angle pi/2 with length 10 points along +z, so (0,0,9) is on it and (9,0,0) is not.
		var up = new AreaFilter_Ray(new Vector3(0, 0, 0), Pi / 2, 10, 1);
		Assert.True(up.filter(new Vector3(0, 0, 9)));
		Assert.False(up.filter(new Vector3(9, 0, 0)));
	}

	[Fact]
	public void TransformfGivesDirectionPositionAndRotation()
	{
		var free = new Transformf(new Vector3(1, 2, 3), new Vector3(0, 90, 0));
		Assert.Equal(0, free.Direction, 4);
		Assert.Equal(new Vector3(1, 2, 3), free.position);
		Assert.Equal(Pi / 2, Transformf.GetDirection(new Vector3(0, 0, 0)), 4);
		// Yaw 180 gives pi/2 - pi = -pi/2, wrapped to 1.5 pi.
		Assert.Equal(Pi * 1.5f, Transformf.GetDirection(new Vector3(0, 180, 0)), 4);

		var go = new GameObject("Attached");
		go.transform.position = new Vector3(4, 5, 6);
		go.transform.eulerAngles = new Vector3(0, 0, 0);
		var attached = new Transformf(go.transform);
		go.transform.position = new Vector3(7, 8, 9);
		// The attached form reads the transform live, so the move made after construction shows.
		Assert.Equal(new Vector3(7, 8, 9), attached.position);
		Assert.Equal(7, attached.Position.x);
		Assert.Equal(Pi / 2, attached.Direction, 4);
		UnityEngine.Object.Destroy(go);
	}

	[Fact]
	public void TheServerClockAdvancesWithLocalTimeAfterUpdate()
	{
		var clock = new ServerClock();
		clock.SetServerTime(1000000);
		Assert.InRange(clock.CurSerTime, 1000000, 1000050);
		System.Threading.Thread.Sleep(30);
		// Server time does not move between updates: after a 30 ms sleep it is still below
		// 1000030.
		Assert.True(clock.CurSerTime < 1000030);
		clock.Update();
		// Update adds the local time elapsed since the server time was set.
		Assert.True(clock.CurSerTime >= 1000030);
		long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		clock.SetServerTime(now);
		Assert.True(clock.IsToday(now));
		Assert.False(clock.IsToday(now - TimeUtils.ONEDAYMILSEC * 2L));
	}

	[Fact]
	public void TimeUtilsFormatInTheLocalZone()
	{
		var clock = new ServerClock();
		long noon = 1710475200000; // 2024-03-15 12:00 in UTC+8
		clock.SetServerTime(noon);
		Assert.Equal("中午12:0", TimeUtils.GetTimeDesc(noon));
		// 12:00 minus 27 hours is 09:00 the day before; plus 5 minutes gives 09:05, printed with
		// the minute unpadded as 9:5.
		Assert.Equal("昨天 上午9:5", TimeUtils.GetTimeDesc(noon - 27 * 3600000L + 5 * 60000));
		Assert.Equal("2023年3月15日 中午12:0", TimeUtils.GetTimeDesc(noon - 366 * 86400000L));
		Assert.Equal("2024/3/15", TimeUtils.GetTimeDesc1(noon));
		Assert.Equal("12:00", TimeUtils.GetTimeDesc2(noon));
		Assert.Equal("前天", TimeUtils.GetTimeDesc2(noon - 2 * 86400000L));
		Assert.Equal("12:00", TimeUtils.GetTimeDesc3(noon));
		Assert.Equal("202403", TimeUtils.GetDateStr(noon));
		Assert.Equal("2024.3.15", TimeUtils.GetDateStr2(noon));
		Assert.Equal("2024-3-15", TimeUtils.GetDateStr3(noon));
		Assert.Equal("20240315", TimeUtils.GetDateStr4(noon));
		Assert.Equal("3.15", TimeUtils.GetDateStr5(noon));
		Assert.Equal("3-15 12:00", TimeUtils.GetDateStr6(noon));
		// 125 seconds is 2 minutes 5 seconds, zero-padded.
		Assert.Equal("02:05", TimeUtils.GetMinuteStr(125));
		Assert.True(TimeUtils.IsSameDay(noon, noon + 3600000));
		// Noon plus 12 hours crosses local midnight, so it falls on a different day.
		Assert.False(TimeUtils.IsSameDay(noon, noon + 12 * 3600000));
		Assert.True(TimeUtils.IsToday(noon));
		Assert.Equal(20240315, TimeUtils.GetDate(TimeUtils.GetDateTime(noon)));
		// One day after the epoch gives 86400, so no local offset is applied to this DateTime.
		Assert.Equal(86400, TimeUtils.GetTotalSecond(new DateTime(1970, 1, 2)));
	}

	[Fact]
	public void SimpleTimerAndTimerComponentFollowGameTime()
	{
		Scene.Ensure();
		var timer = new SimpleTimer(0.1f, false);
		Assert.False(timer.At());
		Scene.Frames(6);
		// Six frames pass the 0.1 s mark; At then reports true once and false afterwards.
		Assert.True(timer.At());
		Assert.False(timer.At());

		var go = new GameObject("Timed");
		// Both timers are configured while inactive, so they start together on activation.
		go.SetActive(false);
		var component = go.AddComponent<Timer>();
		var events = new List<string>();
		component.Delay = 0.1f;
		component.Duration = 0.1f;
		component.OnStart = () => events.Add("start@" + Time.frameCount);
		component.OnStop = () => events.Add("stop@" + Time.frameCount);
		var now = go.AddComponent<Timer>();
		now.Duration = 0.1f;
		now.OnStart = () => events.Add("now");
		now.OnStop = () => events.Add("now done");
		int first = Time.frameCount;
		go.SetActive(true);
		Scene.Frames(15);
		UnityEngine.Object.Destroy(go);
		Assert.Equal(1, events.RemoveAll(e => e == "now"));
		Assert.Equal(1, events.RemoveAll(e => e == "now done"));
		Assert.Equal(2, events.Count);
		Assert.StartsWith("start@", events[0]);
		int started = int.Parse(events[0].Substring(6)), stopped = int.Parse(events[1].Substring(5));
		// The ranges assume about five frames per 0.1 s: the start comes after the 0.1 delay, and
		// the stop about 0.1 later.
		Assert.InRange(started - first, 4, 6);
		Assert.InRange(stopped - first, 9, 11);
	}

	[Fact]
	public void StringUtilityCountsBytesAndConvertsCodes()
	{
		// ASCII counts one byte and the CJK character two, giving 4.
		Assert.Equal(4, StringUtility.CalculateStringByteLen("ab中"));
		Assert.Equal("ab", StringUtility.GetStringOfVaildByteLen("ab中", 3));
		// A limit of 3 drops the character that would make 4 bytes; a limit of 0 returns the whole
		// string.
		Assert.Equal("ab中", StringUtility.GetStringOfVaildByteLen("ab中", 0));
		Assert.True(StringUtility.IsFourByteUtf16("😀", 0));
		Assert.False(StringUtility.IsFourByteUtf16("ab", 1));
		Assert.Equal("ab", StringUtility.RemoveFourByteUtf16("a😀b"));
		// Base 62: 62 is "10", and 0 gives an empty string rather than "0".
		Assert.Equal("10", StringUtility.ToCodeString(62));
		Assert.Equal("", StringUtility.ToCodeString(0));
		Assert.Equal(123456789L, StringUtility.FromCodeString(StringUtility.ToCodeString(123456789)));
		Assert.Equal("a\nb", StringUtility.ToVertical("ab"));
	}

	[Fact]
	public void DictionaryExAppliesPendingChangesOnIterate()
	{
		var dictionary = new DictionaryEx<int, string>();
		dictionary.Add(1, "a");
		dictionary.Add(2, "b");
		Assert.Equal(2, dictionary.Count);
		var seen = new List<int>();
		// Removes and adds made inside Iterator are held until it ends, so only keys 1 and 2 are
		// visited, and afterwards 11 and 12 replace them.
		dictionary.Iterator((k, v) => { seen.Add(k); dictionary.Remove(k); dictionary.Add(k + 10, v); });
		Assert.Equal(new[] { 1, 2 }, seen);
		Assert.False(dictionary.ContainsKey(1));
		Assert.True(dictionary.ContainsKey(11));
		Assert.Equal(2, dictionary.Count);
		seen.Clear();
		dictionary.Iterator((k, v) => seen.Add(k));
		Assert.Equal(new[] { 11, 12 }, seen);

		Notification received = null;
		var observer = new Observer(n => received = n, "ui");
		Assert.True(observer.compareNotifyContext("ui"));
		observer.notifyObserver(new Notification("open", 5));
		Assert.Equal("open", received.name);
		Assert.Equal(5, received.body);
	}

	[Fact]
	public void DisplayPresetsFollowTheDeviceClass()
	{
		// LOW, MIDDLE and HIGH device classes give 5, 7 and 10 shown players. LOW memory turns
		// distortion off even on a HIGH device, so memory is set back to HIGH afterwards.
		Display.MemoryClassify = MEMORY_CLASSIFY.HIGH;
		Display.DeviceClassify = DEVICE_CLASSIFY.LOW;
		Assert.Equal(5, Display.m_nShowPlayerCount);
		Assert.True(Display.bUseLowAsset);
		Display.DeviceClassify = DEVICE_CLASSIFY.MIDDLE;
		Assert.Equal(7, Display.m_nShowPlayerCount);
		Assert.True(Display.bVisibleCulling);
		Display.DeviceClassify = DEVICE_CLASSIFY.HIGH;
		Assert.Equal(10, Display.m_nShowPlayerCount);
		Assert.True(Display.bOpenDistortion);
		Display.MemoryClassify = MEMORY_CLASSIFY.LOW;
		Display.DeviceClassify = DEVICE_CLASSIFY.HIGH;
		Assert.False(Display.bOpenDistortion);
		Display.MemoryClassify = MEMORY_CLASSIFY.HIGH;

		Display.EnterPowerSafeMode();
		Assert.True(Display.bSafePowerMode);
		Display.LeavePowerSafeMode();
		Assert.False(Display.bSafePowerMode);
	}

	static string ReadShared(string path)
	{
		// Sharing ReadWrite and Delete lets the test read the log while FileLog still holds it
		// open for writing.
		using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
		using (var reader = new StreamReader(stream))
			return reader.ReadToEnd();
	}

	[Fact]
	public void FileLogWritesErrorsAndPlainLogsOnlyWhenAskedAndClosesAtStop()
	{
		Scene.Ensure();
		string path = Application.persistentDataPath + "/errorLog.txt";
		// With logAll off only errors reach the file; Flush pushes buffered lines out before each
		// read.
		FileLog.logAll = false;
		Debug.LogError("file log error line");
		Debug.Log("file log plain line");
		FileLog.Flush();
		string text = ReadShared(path);
		Assert.Contains("file log error line", text);
		Assert.DoesNotContain("file log plain line", text);
		FileLog.logAll = true;
		Debug.Log("file log second plain line");
		FileLog.logAll = false;
		FileLog.Flush();
		Assert.Contains("file log second plain line", ReadShared(path));

		MainLogic.Instance.StopApp();
		// Opening with FileShare.None throws IOException while any other handle is open, so
		// success shows StopApp closed the log.
		using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
		{
		}
		// Reopens the log and the scene for the tests that follow.
		FileLog.Init();
		Scene.Restart();
	}

	[Fact]
	public void EncryptedFilesHoldTheBase64Ciphertext()
	{
		var parser = new EncryptXmlParser();
		string path = Path.Combine(Scene.Root, "enc", "config.xml");
		parser.saverEncrypt(path, "<config a=\"1\"/> text");
		string stored = File.ReadAllText(path, Encoding.UTF8);
		// The file holds the base64 text itself, as long as Encrypt's output for the same input.
		Assert.Equal(32, Convert.FromBase64String(stored).Length);
		Assert.Equal(parser.Encrypt("<config a=\"1\"/> text").Length, stored.Length);
		Assert.NotEqual("<config a=\"1\"/> text", stored);
		// A separate parser instance decrypts it, so the key does not depend on the instance.
		Assert.Equal("<config a=\"1\"/> text", new EncryptXmlParser().Decrypt(stored));
	}
}
