/*
 * Tests script-level remote calls: a CallObjectProxyFunc sends the values of its
 * ProxyFunctionParam variables through the proxy registered for an interface name, a servlet
 * writes the arriving values into its own param variables by index and runs its TallyAction, and
 * the reply fills the caller's out params and runs the caller's callback. BuildScene fills the
 * shared remote GameObject; TallyAction counts accumulate across tests, so a test reads a count
 * before calling and checks the change.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class RemoteCallTests
{
	/// <summary>
	/// The servlet's parameter variables, which arriving calls overwrite and tests read back.
	/// </summary>
	static GameObject remote;
	static CommonVariable<int> price;
	static CommonVariable<string> item;

	static CommonVariable<T> Var<T>(GameObject go, T value)
	{
		var v = go.AddComponent<CommonVariable<T>>();
		v.value = value;
		return v;
	}

	/// <summary>
	/// Adds a TallyAction under key; TallyAction.Count(key) reports how often that key ran.
	/// </summary>
	static TallyAction Tally(GameObject go, string key)
	{
		var action = go.AddComponent<TallyAction>();
		action.key = key;
		return action;
	}

	/// <summary>
	/// The scene's remote services, placed as the editor would: a shop servlet of service 7 with a
	/// call and a oneway method, its proxy, a proxy of service 8 that no servlet serves, and a
	/// proxy of service 9 whose stub the test registers.
	/// </summary>
	internal static void BuildScene()
	{
		remote = new GameObject("Remote");
		price = Var(remote, 0);
		item = Var(remote, "");
		var buy = remote.AddComponent<ServletFunction>();
		buy.methodId = 1;
		buy.func = Tally(remote, "servlet.buy");
		// Arriving values are matched by index: index 0 goes to price and 6 to item, and values at
		// other indices find no variable here.
		buy.functionParams = new[] { ServletParam(0, price), ServletParam(6, item) };
		var notify = remote.AddComponent<ServletFunction>();
		notify.methodId = 2;
		notify.func = Tally(remote, "servlet.notify");
		notify.functionParams = new[] { ServletParam(1, item) };
		var servlet = remote.AddComponent<ServletVariable>();
		servlet.serviceType = 7;
		servlet.interfaceName = "IShop";
		servlet.functions = new[] { buy, notify };

		var shop = remote.AddComponent<ProxyVariable>();
		shop.serviceType = 7;
		shop.interfaceName = "IShop";
		// Method 2 is oneway with timeout 0; the bank proxy below has the short timeout of 100
		// that the timeout test outlasts.
		shop.functions = new[] { ProxyFunction(shop, 1, false, 3000), ProxyFunction(shop, 2, true, 0) };
		var bank = remote.AddComponent<ProxyVariable>();
		bank.serviceType = 8;
		bank.interfaceName = "IBank";
		bank.functions = new[] { ProxyFunction(bank, 1, false, 100) };
		var calc = remote.AddComponent<ProxyVariable>();
		calc.serviceType = 9;
		calc.interfaceName = "ICalc";
		calc.functions = new[] { ProxyFunction(calc, 1, false, 3000) };
	}

	static ServletFunctionParam ServletParam(int index, ScriptVariable variable)
	{
		var p = remote.AddComponent<ServletFunctionParam>();
		p.index = index;
		p.variable = variable;
		return p;
	}

	static ProxyFunction ProxyFunction(ProxyVariable proxy, int methodId, bool oneway, int timeout)
	{
		var f = remote.AddComponent<ProxyFunction>();
		f.proxy = proxy;
		f.methodId = methodId;
		f.methodName = "m" + methodId;
		f.oneway = oneway;
		f.timeout = timeout;
		return f;
	}

	/// <summary>
	/// Builds a call whose callback is a TallyAction under callbackKey.
	/// </summary>
	static CallObjectProxyFunc Call(GameObject go, string interfaceName, int methodId, string callbackKey, params ProxyFunctionParam[] parameters)
	{
		var call = go.AddComponent<CallObjectProxyFunc>();
		call.interfaceName = interfaceName;
		call.methodId = methodId;
		call.funcParams = parameters;
		call.callback = Tally(go, callbackKey);
		return call;
	}

	static ProxyFunctionParam Param(GameObject go, int index, bool isOut, ScriptVariable variable)
	{
		var p = go.AddComponent<ProxyFunctionParam>();
		p.index = index;
		// isOut marks a param filled from the reply.
		p.isOut = isOut;
		p.variable = variable;
		return p;
	}

	[Fact]
	public void TheStartHandsTheSceneItsProxiesAndStubs()
	{
		Scene.Ensure();
		Assert.True(hcore.System.Instance.Connected);
		ProxyVariable shop = ProxyManager.instance.GetProxy("IShop");
		// The start connected the system, gave the IShop proxy variable its proxy and the servlet
		// its stub; an interface with no proxy gives null.
		Assert.NotNull(shop.proxy);
		Assert.NotNull(remote.GetComponent<ServletVariable>().stub);
		Assert.Null(ProxyManager.instance.GetProxy("INone"));
	}

	[Fact]
	public void AScriptCallReachesTheServletAndItsReplyRunsTheCallback()
	{
		Scene.Ensure();
		var go = new GameObject("Caller");
		var result = Var(go, 99);
		var call = Call(go, "IShop", 1, "shop.reply",
			Param(go, 0, false, Var(go, 12)),
			Param(go, 6, false, Var(go, "apple")),
			Param(go, 5, false, Var(go, new List<int> { 1, 2 })),
			Param(go, 2, true, result));
		int served = TallyAction.Count("servlet.buy");
		call.Run();
		// The call is asynchronous: there is no reply right after Run.
		Assert.Equal(0, TallyAction.Count("shop.reply"));
		Assert.True(Scene.RunUntil(() => TallyAction.Count("shop.reply") == 1));
		Assert.Equal(served + 1, TallyAction.Count("servlet.buy"));
		Assert.Equal(12, price.value);
		Assert.Equal("apple", item.value);
		// The servlet got price 12 and item "apple"; the list at index 5 matches no servlet param,
		// and the out param at index 2 comes back as 0 though it held 99 and the servlet binds
		// nothing at that index.
		Assert.Equal(0, result.value);

		var stub = hcore.System.Instance.CreateStub(9, "ICalc");
		stub.process = (ins, os, methodId, serviceType) =>
		{
			os.WriteCount(4);
			hcore.Serializer.Save(os, 0, typeof(int), 1000);
			hcore.Serializer.Save(os, 1, typeof(string), "sum");
			hcore.Serializer.Save(os, 2, typeof(int), 13);
			hcore.Serializer.Save(os, 3, typeof(int), 42);
		};
		var low = Var(go, 0);
		var high = Var(go, 0);
		var message = go.AddComponent<ProtoVariable>();
		Call(go, "ICalc", 1, "calc.reply", Param(go, 0, false, Var(go, 5)), Param(go, 1, true, message), Param(go, 2, true, low), Param(go, 3, true, high)).Run();
		Assert.True(Scene.RunUntil(() => TallyAction.Count("calc.reply") == 1));
		Assert.Equal("sum", message.data);
		Assert.Equal(13, low.value);
		Assert.Equal(42, high.value);
		UnityEngine.Object.Destroy(go);
	}

	[Fact]
	public void OnewayCallsRunTheServletWithoutAReplyAndUnknownTargetsDoNothing()
	{
		Scene.Ensure();
		var go = new GameObject("Oneway");
		int notified = TallyAction.Count("servlet.notify");
		Call(go, "IShop", 2, "shop.oneway", Param(go, 1, false, Var(go, "pear"))).Run();
		Assert.True(Scene.RunUntil(() => TallyAction.Count("servlet.notify") == notified + 1));
		Scene.Frames(20);
		Assert.Equal("pear", item.value);
		// A oneway call runs the servlet and sets item, but even after 20 more frames no callback
		// runs.
		Assert.Equal(0, TallyAction.Count("shop.oneway"));

		Call(go, "IShop", 9, "shop.unknown").Run();
		Call(go, "INone", 1, "none.unknown").Run();
		Scene.Frames(20);
		Assert.Equal(0, TallyAction.Count("shop.unknown"));
		// An unknown method id or interface name runs neither a servlet nor a callback.
		Assert.Equal(0, TallyAction.Count("none.unknown"));
		UnityEngine.Object.Destroy(go);
	}

	[Fact]
	public void ACallAnsweredAfterItsTimeoutSetsNoOutParamsAndRunsNoCallback()
	{
		Scene.Ensure();
		var go = new GameObject("Timeout");
		var result = Var(go, 99);
		var late = new hcore.System();
		late.Init("late servlet");
		// A second system serves IBank, which no servlet in the scene serves; its stub would
		// answer out param 1 with 5.
		late.CreateStub(8, "IBank").process = (ins, os, methodId, serviceType) =>
		{
			os.WriteCount(1);
			hcore.Serializer.Save(os, 1, typeof(int), 5);
		};
		System.Threading.Thread.Sleep(50);
		Call(go, "IBank", 1, "bank.reply", Param(go, 0, false, Var(go, 1)), Param(go, 1, true, result)).Run();
		long until = hcore.TimeUtility.currentTimeMillis + 200;
		Assert.True(Scene.RunUntil(() => hcore.TimeUtility.currentTimeMillis > until));
		// The late system handles the call only now, after the first 200 ms wait has outlasted the
		// bank proxy's timeout of 100.
		late.Update();
		until = hcore.TimeUtility.currentTimeMillis + 200;
		Assert.True(Scene.RunUntil(() => hcore.TimeUtility.currentTimeMillis > until));
		late.Stop();
		Assert.Equal(0, TallyAction.Count("bank.reply"));
		// The late answer is ignored: no callback ran and result keeps 99.
		Assert.Equal(99, result.value);
		UnityEngine.Object.Destroy(go);
	}
}
