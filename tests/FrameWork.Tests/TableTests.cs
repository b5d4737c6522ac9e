/*
 * Tests the table layer: CSV configs that fill a static row map lazily on first lookup or through
 * an async load, the tab-separated parser, the framework's own tables with the string and variable
 * lookups built on them, scene components that read script tables into variables, and XML config
 * helpers with their defaults. Each fact first calls TestAssets.Use(Folder()), so it reads the
 * shipped tables plus the Item and Goods files defined here. Row maps are static and outlive a
 * fact, so the first test reloads the shipped Constant table and re-inits VariableSystem before it
 * returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using hcore;
using UnityEngine;
using Xunit;

public class TableTests
{
	/// <summary>
	/// Four header lines shared by both test tables: column names, column types, the role of each
	/// column and a comment line. The parser skips exactly four lines, so data rows start on the
	/// fifth; Item rows fill only the first two columns.
	/// </summary>
	const string Header = "a\tb\tc\td\te\nint\tint\tstring\tstring\tjson\nkey\tkey\tvalue\tindex\tvalue\ncomment\n";

	/// <summary>A table as a game writes one.</summary>
	public class Table_Item : Table
	{
		[TableMember(0, true)] public int Id;
		[TableMember(1, false)] public string Name;
		/// <summary>
		/// Static and keyed by Id; Load writes map[Id] = this, so a later row with the same Id
		/// replaces the earlier one.
		/// </summary>
		public static Dictionary<int, Table_Item> map = new Dictionary<int, Table_Item>();
		/// <summary>
		/// Combined with +=, so registering the same callback twice makes one lazy lookup invoke it
		/// twice.
		/// </summary>
		static LoadFileCallback _loadFileCallback;
		/// <summary>
		/// Set before the callback runs in getById, so a lookup made while the load is in progress
		/// does not start a second load.
		/// </summary>
		static bool _loaded;
		/// <summary>
		/// Counts SetLoaded calls for the whole run and is never reset; only the first test reads
		/// it.
		/// </summary>
		public static int loadedCalls;

		public void Load(List<string> columns)
		{
			// int.Parse throws on an empty or non-numeric id column.
			Id = int.Parse(columns[0]);
			Name = columns[1];
			map[Id] = this;
		}

		public static void SetLoaded() { _loaded = true; loadedCalls++; }
		/// <summary>
		/// Resets _loaded but keeps the callback, so the next getById loads the file again.
		/// </summary>
		public static void Clear() { map.Clear(); _loaded = false; }
		public static void SetLoadFileCallback(LoadFileCallback callback) { _loadFileCallback += callback; }

		public static Table_Item getById(int id)
		{
			// Lazy load: only the first lookup after construction or Clear runs the callback.
			if (!_loaded && _loadFileCallback != null)
			{
				_loaded = true;
				_loadFileCallback();
			}
			Table_Item row;
			// TryGetValue leaves row null for an unknown id, which is what the method returns.
			map.TryGetValue(id, out row);
			return row;
		}
	}

	static string Folder()
	{
		// Item's second row is quoted with doubled quotes and should read back as Big "Axe". The
		// three Goods rows end in \r\n and carry two key columns, an index word and a JSON list:
		// 101/3, 102/3 and 103/4.
		return TestAssets.Folder(new Dictionary<string, string>
		{
			{ "Data/Item.txt", Header + "1\tSword\n2\t\"Big \"\"Axe\"\"\"\n" },
			{ "Data/Goods.txt", Header + "101\t3\tSword\tweapon\t[1,2]\r\n102\t3\tShield\tarmour\t[]\r\n103\t4\tBow\tweapon\t[3]\r\n" },
		});
	}

	[Fact]
	public void CsvConfigsLoadLazilyOrAsyncAndReloadWhatTheRemoteChanged()
	{
		TestAssets.Use(Folder());
		var config = new BaseCsvConfig<Table_Item>("Data/Item");
		// No load is called before this lookup, so the row arrives through getById's lazy path.
		Assert.Equal("Sword", Table_Item.getById(1).Name);
		Assert.Equal("Big \"Axe\"", Table_Item.getById(2).Name);
		config.Clear();
		Assert.Empty(Table_Item.map);
		bool? result = null;
		config.LoadAsync(ok => result = ok);
		// RunUntil pumps frames until the async callback reports true, and returns false if it
		// never does.
		Assert.True(Scene.RunUntil(() => result == true));
		Assert.Equal(1, Table_Item.loadedCalls);
		Assert.Equal(2, Table_Item.map.Count);
		// A freshly loaded table has nothing to reload.
		Assert.False(config.IsToReload());

		string remote = Path.Combine(Scene.Root, "tables" + Guid.NewGuid().ToString("N"));
		// The remote common group holds only a Constant table whose row (1,-1) is 61, where the
		// shipped value is 60; the platform group is empty.
		TestAssets.Write(remote, "common", new Dictionary<string, string> { { "PublicTables/Constant.txt", Header + "1\t-1\t61\t1\n" } });
		TestAssets.Write(remote, BasePlatform.instance.PlatformString, new Dictionary<string, string>());
		using (var server = new LoopbackServer(remote))
		{
			StreamingAssetsManager.remoteUrl = server.Url;
			bool checkedRemote = false;
			Singleton<StreamingAssetsManager>.instance.BeginInitRemoteOnly(e => checkedRemote = true, false);
			Assert.True(Scene.RunUntil(() => checkedRemote));
			TableManager.reloadAll();
			// reloadAll runs after the remote version list has been read; the wait ends once key
			// (1,-1) reads the remote 61.
			Assert.True(Scene.RunUntil(() => Table_Constant.getByKey(1, -1) != null && Table_Constant.getByKey(1, -1).Value == "61"));
			StreamingAssetsManager.remoteUrl = null;
			// Row (2,1) exists locally but not in the remote file, so after the reload the table
			// holds only the remote rows.
			Assert.Null(Table_Constant.getByKey(2, 1));
		}
		// Restores the shipped Constant table and the variables built from it for the tests that
		// follow.
		TestAssets.Use(Folder());
		Table_Constant.Clear();
		new BaseCsvConfig<Table_Constant>("PublicTables/Constant").LoadSync();
		VariableSystem.Init();
	}

	[Fact]
	public void TheParserSkipsFourHeaderLinesAndReadsQuotedFields()
	{
		var parser = new CsvParser();
		// Three lines fall short of the four header lines, so init fails.
		Assert.False(parser.init("one\ntwo\nthree\n"));
		parser = new CsvParser();
		// Fields are tab-separated and records end in \n or \r\n. A quoted field may hold a
		// newline and reads "" as one quote, and the last line is read even without a newline.
		Assert.True(parser.init("h1\nh2\nh3\nh4\na\t\"b\"\"c\"\td\r\n\"multi\nline\"\tx\nlast"));
		Assert.True(parser.parseLine());
		Assert.Equal(new[] { "a", "b\"c", "d" }, parser.getRecords());
		Assert.True(parser.parseLine());
		Assert.Equal(new[] { "multi\nline", "x" }, parser.getRecords());
		Assert.True(parser.parseLine());
		Assert.Equal(new[] { "last" }, parser.getRecords());
		Assert.False(parser.parseLine());
		parser = new CsvParser();
		// A quote that never closes runs the field to the end of the input.
		Assert.True(parser.init("h1\nh2\nh3\nh4\na\t\"open"));
		Assert.True(parser.parseLine());
		Assert.Equal(new[] { "a", "open" }, parser.getRecords());
	}

	[Fact]
	public void TheFrameworkTablesIndexTheirRowsAndSkipBadOnes()
	{
		TestAssets.Use(Folder());
		Assert.Equal("60", Table_Constant.getByKey(1, -1).Value);
		Assert.Null(Table_Constant.getByKey(1, 0));
		// The flag splits the shipped rows one true and two false, and SyncClientMap holds those
		// two false rows' worth of entries.
		Assert.Single(Table_Constant.getListBySyncClient(true));
		Assert.Equal(2, Table_Constant.getListBySyncClient(false).Count);
		Assert.Equal(2, Table_Constant.SyncClientMap.Count);

		var window = new Table_UIWnd();
		window.Load(new List<string> { "TestWnd", "ui/test", "2", "", "1", "7", "0", "1", "0", "0", "0", "0" });
		var row = Table_UIWnd.getByName("TestWnd");
		Assert.False(row.IsMainWnd);
		Assert.True(row.IsBlurBG);
		Assert.True(row.DestroyOnHide);
		Assert.Equal(7, row.GroupId);
		// A row with a non-numeric third column and too few columns logs exactly one error and is
		// not registered by name.
		Assert.Single(Scene.ErrorsDuring(() => new Table_UIWnd().Load(new List<string> { "BadWnd", "ui/bad", "x" })));
		Assert.Null(Table_UIWnd.getByName("BadWnd"));

		Assert.Equal("Welcome, {0}!", Table_StrDictionary.getById(1).Value);
		// Unlike Table_Item, a duplicate id logs an error and the first row stays.
		Assert.Single(Scene.ErrorsDuring(() => new Table_StrDictionary().Load(new List<string> { "1", "duplicate" })));
		Assert.Equal("Welcome, {0}!", Table_StrDictionary.getById(1).Value);
		Assert.Null(Table_StrDictionary.getById(99));

		var copy = new Table_Constant();
		// Copy fills the new instance with the source row's field values.
		TableUtils.Copy(Table_Constant.getByKey(2, 2), copy);
		Assert.Equal(2, copy.Param);
		Assert.Equal("20", copy.Value);
	}

	[Fact]
	public void VariablesAndStringsReadTheTables()
	{
		TestAssets.Use(Folder());
		Assert.Equal(10, VariableSystem.Get<int>(2, 1));
		Assert.Equal("20", VariableSystem.Get<string>(2, 2));
		Assert.Equal(60, VariableSystem.Get<int>(1, 5));
		// Asked with a single key, Get returns 0.
		Assert.Equal(0, VariableSystem.Get<int>(3));

		Assert.Equal("Welcome, Bob!", StrDictionary.GetStr(1, "Bob"));
		Assert.Equal("Line one\nLine two", StrDictionary.GetStr(2));
		Assert.Contains("not found", StrDictionary.GetStr(404));
		// Missing and negative ids return message text instead of throwing.
		Assert.Contains("invalid", StrDictionary.GetStr(-1));
		new Table_StrDictionary().Load(new List<string> { "90", "bad {0" });
		string raw = null;
		// A malformed format string logs one error and the raw stored text comes back.
		Assert.Single(Scene.ErrorsDuring(() => raw = StrDictionary.GetStr(90, "x")));
		Assert.Equal("bad {0", raw);
		Assert.True(StrDictionary.FindStr(2));
		Assert.False(StrDictionary.FindStr(404));
		// "#id#arg" is looked up and formatted; text without the leading # passes through
		// unchanged.
		Assert.Equal("Welcome, Cy!", StrDictionary.ParseStr("#1#Cy"));
		Assert.Equal("plain", StrDictionary.ParseStr("plain"));
		// After formatting, #r becomes a newline.
		Assert.Equal("a\nb", StrDictionary.Format("{0}#r{1}", "a", "b"));

		var go = new GameObject("Strings");
		var arg = go.AddComponent<CommonVariable<string>>();
		arg.value = "Di";
		var text = go.AddComponent<StrDictionaryVariable>();
		text.strId = 1;
		text.args = new ScriptVariable[] { arg };
		// The variable formats string 1 with the current values of its argument variables.
		Assert.Equal("Welcome, Di!", text.getValue());
		UnityEngine.Object.Destroy(go);

		var data = new StringDataCollection();
		data.Set("hp", 5);
		// Setting a key a second time logs one error and keeps the first value.
		Assert.Single(Scene.ErrorsDuring(() => data.Set("hp", 6)));
		Assert.Equal(5, data.Get<int>("hp"));
		int missing = -1;
		Assert.False(data.Get("mp", ref missing));
		// The ref overload reports a missing key with false, while the generic overload throws.
		Assert.Throws<InternerErrorException>(() => data.Get<int>("mp"));
	}

	[Fact]
	public void ScriptTablesAreKeyedIndexedAndReadIntoVariables()
	{
		TestAssets.Use(Folder());
		var go = new GameObject("Tables");
		// Kept inactive while every component is wired, so their activation runs once all fields
		// are set.
		go.SetActive(false);
		var goods = go.AddComponent<CsvTableVariable>();
		goods.tableName = "Goods";
		// Key 1 is column 0 (101..103), key 2 is column 1 (3 or 4), index 1 is column 3
		// (weapon/armour) and index 2 is column 1 again.
		goods.key1Index = 0;
		goods.key2Index = 1;
		goods.index1Index = 3;
		goods.index2Index = 1;
		var tableField = go.AddComponent<TableVariable>();
		tableField.dataType = "ScriptTable#Table_Goods#";
		var name = go.AddComponent<TableFieldVariable>();
		name.table = tableField;
		name.index = 2;
		name.dataType = "System.String";
		var ids = go.AddComponent<TableFieldVariable>();
		ids.table = tableField;
		ids.index = 4;
		ids.dataType = typeof(List<int>).FullName;
		var key = go.AddComponent<CommonVariable<int>>();
		key.value = 102;
		var key2 = go.AddComponent<CommonVariable<int>>();
		key2.value = 3;
		var get = go.AddComponent<GetTableFunc>();
		get.tableName = "Goods";
		get.key1 = key;
		get.key2 = key2;
		get.table = tableField;
		var map = go.AddComponent<DictionaryVariable>();
		var getMap = go.AddComponent<GetTableDataMapFunc>();
		getMap.tableName = "Goods";
		getMap.dictionary = map;
		go.SetActive(true);

		// Activation links the components but loads no rows.
		Assert.Empty(goods.DataMap);
		Assert.Same(goods, tableField.csvTable);
		getMap.Run();
		Assert.Equal(3, map.datas.Count);
		get.Run();
		Assert.Equal("Shield", name.getValue());
		// Column 4 of row 102 is "[]", read as an empty List<int>.
		Assert.Equal(new List<int>(), ids.getValue());
		// weapon matches 101 and 103; the index value "3" matches 101 and 102.
		Assert.Equal(2, goods.Index1Map["weapon"].Count);
		Assert.Equal(2, goods.Index2Map["3"].Count);
		// Both keys must match: 101 needs "3" as its second key, not "".
		Assert.Null(goods.getById("101", ""));
		// The dictionary function keys rows as "key1:key2", so 102/3 becomes "102:3".
		Assert.Same(goods.getById("102", "3"), map.datas["102:3"]);

		var single = new GameObject("Single");
		single.SetActive(false);
		var byId = single.AddComponent<CsvTableVariable>();
		byId.tableName = "Item";
		single.SetActive(true);
		// With no key columns set, Item rows are found by column 0 and an empty second key.
		Assert.Equal("Sword", byId.getById("1", "").Get(1, typeof(string)));
		UnityEngine.Object.Destroy(go);
		UnityEngine.Object.Destroy(single);
	}

	public class ShopConfig : BaseConfig<ShopConfig>
	{
		public List<string> items = new List<string>();

		public void Load(string text) { LoadXml(text); }

		protected override bool AddOneConfig(Hashtable attributes)
		{
			// Returning false here is what turns <broken/> into the one logged error in the XML
			// test.
			if (attributes == null || !attributes.ContainsKey("name"))
				return false;
			// The defaults show when an attribute is missing: pear gives -1, 1 and 9. The
			// unparsable stock "x" on apple gives 0, not 9.
			items.Add(GetString(attributes, "name") + ":" + GetInt(attributes, "price", -1) + ":" + GetFloat(attributes, "rate", 1f) + ":" + GetInt(attributes, "stock", 9));
			return true;
		}

		public string ReadAttributes(XmlAttributeCollection a)
		{
			// price "bad" reads as 0, not the default 3; only a missing rate falls back to 0.5.
			return GetString(a, "name", "none") + ":" + GetInt(a, "price", 3) + ":" + GetFloat(a, "rate", 0.5f);
		}

		public string ReadChildren(XmlNode node)
		{
			int count; float weight; bool open; string title;
			GetChildNodeValue(node, "count", out count, 1);
			GetChildNodeValue(node, "weight", out weight, 2f);
			// The test's child value 7 reads as True, and a missing child gives False.
			GetChildNodeValue(node, "open", out open);
			// Returns whether the child was found: True for Fig, False on an empty element, which
			// keeps "untitled".
			bool found = GetChildNodeValue(node, "title", out title, "untitled");
			return count + ":" + weight + ":" + open + ":" + title + ":" + found;
		}

		public string ReadElement(XElement e)
		{
			// These XElement overloads fall back to the default both for an unparsable value (bad
			// gives 7) and for a missing one (none gives 8). The long 9000000000 does not fit an
			// int.
			return Get(e, "on", false) + ":" + Get(e, "b", (byte)0) + ":" + Get(e, "l", 0L) + ":" + Get(e, "d", 0.0) + ":" + Get(e, "s", "x") + ":" + Get(e, "bad", 7) + ":" + Get(e, "none", 8);
		}
	}

	[Fact]
	public void XmlConfigsReadEachRootChildAndTheirValues()
	{
		Scene.Ensure();
		var config = ShopConfig.instance;
		var errors = Scene.ErrorsDuring(() => config.Load("<shop><item name=\"apple\" price=\"3\" rate=\"0.5\" stock=\"x\"/><broken/><item name=\"pear\"/></shop>"));
		Assert.Single(errors);
		// apple and pear are added; <broken/> lacks a name and is skipped.
		Assert.Equal(new[] { "apple:3:0.5:0", "pear:-1:1:9" }, config.items);

		var doc = new XmlDocument();
		doc.LoadXml("<item name=\"fig\" price=\"bad\"><count>4</count><open>7</open><title>Fig</title></item>");
		Assert.Equal("fig:0:0.5", config.ReadAttributes(doc.DocumentElement.Attributes));
		Assert.Equal("4:2:True:Fig:True", config.ReadChildren(doc.DocumentElement));
		Assert.Equal("1:2:False:untitled:False", config.ReadChildren(doc.CreateElement("empty")));
		var element = XElement.Parse("<e on=\"true\" b=\"200\" l=\"9000000000\" d=\"1.25\" s=\"text\" bad=\"x\"/>");
		Assert.Equal("True:200:9000000000:1.25:text:7:8", config.ReadElement(element));
	}
}
