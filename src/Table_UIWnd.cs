/*
 * Describes one UI window row and keeps a static map of all loaded rows, keyed by name. Load
 * parses one row's twelve columns into fields and registers the row under Name. getByName and
 * getNameMap run the registered load-file callback on first use, unless SetLoaded has already
 * marked the table as loaded.
 */
using System.Collections.Generic;
using System;
using hcore;

public class Table_UIWnd : Table
{
    /// <summary>
    /// The TableMember indices match the column positions that Load reads.
    /// </summary>
    [TableMember(0, true )]
    public string Name;
    [TableMember(1, false)]
    public string Path;
    [TableMember(2, false)]
    public bool IsMainWnd;
    [TableMember(3, false)]
    public bool IsSceneWnd;
    [TableMember(4, false)]
    public bool IsBlurBG;
    [TableMember(5, false)]
    public int GroupId;
    [TableMember(6, false)]
    public bool IsFullScreenWnd;
    [TableMember(7, false)]
    public bool DestroyOnHide;
    [TableMember(8, false)]
    public bool DestroyOnChangeScene;
    [TableMember(9, false)]
    public bool CanHideByMainWnd;
    [TableMember(10, false)]
    public bool HideOnChangeScene;
    [TableMember(11, false)]
    public bool HideMainCamera;

    private static LoadFileCallback _loadFileCallback;

    static Dictionary<string, Table_UIWnd> ms_NameMap = new Dictionary<string, Table_UIWnd>();

    public void Load(List<string> columns)
    {
        try
        {
           Name = columns[0];
            Path = columns[1];
            // A flag is true only for the value 1, so '1' gives true and '2' gives false; an empty
            // column leaves the field unchanged.
            if (columns[2] != "")
            {
                IsMainWnd = int.Parse(columns[2]) == 1;
            }
            if (columns[3] != "")
            {
                IsSceneWnd = int.Parse(columns[3]) == 1;
            }
            if (columns[4] != "")
            {
                IsBlurBG = int.Parse(columns[4]) == 1;
            }
            if (columns[5] != "")
            {
                GroupId = int.Parse(columns[5]);
            }
            if (columns[6] != "")
            {
                IsFullScreenWnd = int.Parse(columns[6]) == 1;
            }
            if (columns[7] != "")
            {
                DestroyOnHide = int.Parse(columns[7]) == 1;
            }
            if (columns[8] != "")
            {
                DestroyOnChangeScene = int.Parse(columns[8]) == 1;
            }
            if (columns[9] != "")
            {
                CanHideByMainWnd = int.Parse(columns[9]) == 1;
            }
            if (columns[10] != "")
            {
                HideOnChangeScene = int.Parse(columns[10]) == 1;
            }
            if (columns[11] != "")
            {
                HideMainCamera = int.Parse(columns[11]) == 1;
            }
           // Registration comes last, so a row that throws earlier is not added; a duplicate Name
           // also throws here.
           ms_NameMap.Add(Name, this);
        }
        catch (Exception)
        {
            // Any exception from parsing, a missing column or a duplicate name is logged here and
            // not rethrown.
            LogSystem<LogicLog>.Error("load ./ClientTables/UIWnd.txt :" + Name + "failed!");
        }
    }

    static bool _loaded = false;

    public static void SetLoaded()
    {
        _loaded = true;
    }

    /// <summary>
    /// Does not reset _loaded, so lookups after Clear do not reload the table.
    /// </summary>
    public static void Clear()
    {
        ms_NameMap.Clear();
    }

    public static Table_UIWnd getByName(string key)
    {
        if (!_loaded && _loadFileCallback != null)
        {
            // _loaded is set before the callback runs, so lookups made inside the callback do not
            // trigger it again.
            _loaded = true;
            _loadFileCallback();
        }

        Table_UIWnd ret;
        if (ms_NameMap.TryGetValue(key, out ret))
        {
            return ret;
        }
        return null;
    }

    public static Dictionary<string, Table_UIWnd> getNameMap()
    {
        if (!_loaded && _loadFileCallback != null)
        {
            _loaded = true;
            _loadFileCallback();
        }
        return ms_NameMap;
    }

    public static void SetLoadFileCallback(LoadFileCallback callback)
    {
        // Callbacks accumulate through +=, and all of them run on the first lazy load.
        _loadFileCallback += callback;
    }
}
