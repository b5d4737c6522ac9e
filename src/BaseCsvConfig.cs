/*
 * Loads a tab-separated text asset line by line, building a new T for each line and passing it
 * that line's fields. The class reaches T only through optional public static methods found by
 * reflection: SetLoadFileCallback receives LoadSync so the table can start a load itself,
 * SetLoaded runs after an asynchronous load succeeds, and Clear empties the table. _loaded turns
 * repeat loads into no-ops until Clear resets it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using hcore;
using System.Reflection;

public class BaseCsvConfig<T> : IBaseCsvConfig where T : Table, new()
{
    public string fileName;
    private bool _loaded;

    public BaseCsvConfig()
    {
        
    }

    public BaseCsvConfig(string filename)
    {
        fileName = filename;
        // The lookup ignores case, and a table without this method simply gets no callback.
        MethodInfo method = typeof(T).GetMethod("SetLoadFileCallback",BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public);
		if (method != null) {
			method.Invoke (null,new System.Object[]{new LoadFileCallback(LoadSync)});
		}
    }

    public void LoadSync()
    {
        if (_loaded)
        {
            return;
        }

        try
        {
			string txt = Singleton<AssetLoader>.instance.LoadString(fileName);
			LoadCsv(txt);
        }
        catch (Exception e)
        {
            LogSystem<FrameworkLog>.Error(fileName + " load failure." + (e != null ? e.Message :""));
        }
    }

    public void LoadAsync( Action<bool> action = null)
    {
        if (_loaded)
        {
			if (action != null){
				action(true);
			}
			return;
        }

        try
        {
			// Exceptions thrown inside this callback are not caught by the surrounding try, so
			// action(false) covers only failures while starting the load; a text that does not
			// parse reports false as well.
			Singleton<AssetLoader>.instance.LoadString(fileName,delegate(string text, string tag) {
				LoadCsv(text);
				MethodInfo method = typeof(T).GetMethod("SetLoaded",BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public);
				if (method != null && _loaded) {
					method.Invoke(null,null);
				}

				if(action != null){
					action(_loaded);
				}
			});
        }
        catch (Exception e)
        {
            LogSystem<FrameworkLog>.Error(fileName + " load failure." + (e != null ? e.Message : ""));
            if (action != null)
            {
                action(false);
            }
        }
    }

    public bool IsToReload()
    {
		// The change check uses fileName plus ".txt" in the common group, while the loads pass
		// fileName alone.
		return Singleton<AssetLoader>.instance.IsResChanged(this.fileName + ".txt",ResUtils.CommonGroupName);
    }

    public void Clear()
    {
		MethodInfo method = typeof(T).GetMethod("Clear",BindingFlags.IgnoreCase | BindingFlags.Static | BindingFlags.Public);
		if (method != null) {
			method.Invoke(null,null);
		}
 	
		_loaded = false;
    }

    protected virtual void LoadCsv(string text)
    {
        CsvParser parser = new CsvParser();
        // If the text cannot be initialised, _loaded stays false, so LoadAsync reports false and a
        // later load tries again.
        if (!parser.init(text, '\t'))
        {
            LogSystem<FrameworkLog>.Error("BaseCsvConfig LoadCsv failed!");
            return;
        }
		while (parser.parseLine())
		{
			LoadData(parser.getRecords());
		}
		
		_loaded = true;
    }

    protected virtual void LoadData(List<string> records)
    {
        // Every line gets a fresh T instance, whose Load receives that line's fields.
        new T().Load(records);
    }
}
