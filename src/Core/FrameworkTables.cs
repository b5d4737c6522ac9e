/// <summary>
/// Registers the framework's own tables with TableManager at load.
/// </summary>
public static class FrameworkTables
{
	[InitOnLoad]
	static void Register()
	{
		TableManager.AddTable(new BaseCsvConfig<Table_Constant>("PublicTables/Constant"));
		TableManager.AddTable(new BaseCsvConfig<Table_UIWnd>("ClientTables/UIWnd"));
		TableManager.AddTable(new BaseCsvConfig<Table_StrDictionary>("ClientTables/StrDictionary"));
	}
}
