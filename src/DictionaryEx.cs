/*
 * Wraps Dictionary so that Add and Remove are staged in two side dictionaries instead of changing
 * the main one. Lookups and Count combine the main contents with the staged entries. Iterator
 * merges the staged entries into the main dictionary and then enumerates it, so writes made while
 * it runs are staged again rather than changing the dictionary being enumerated.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 字典类，本类库是为了解决多线程同时读写一个Dictionary对象时的问题
/// 他依然是一份Dictionary，但当需要进行写操作时，他是使用另一个独立的
/// Dictionary在进行报存，当一次写操作完成后，就合并到主Dictinoary中。
/// 如：
///	auto_update_config = new DictionaryEx<int, AutoUpdateConfig>();
/// auto_update_config[configItem.id] = configItem;
/// auto_update_config.Iterator(() =>{ /** do something */ });
/// 这样，当在添加时（是在Iterator调用之后）就会使用另一个独立的Dictionary进行保存,
/// 当Iterator的所有操作完成后，主线程获得运行时间片中，在执行合并操作，以保证所有
///	的操作是线程安全的.
/// 
/// 特别注意：本字典要求所有对字典对象的遍历修改操作必须要真正的结束(
/// 调用Iterator或遍历GetEnumerator后就算是结束)，才可进行下一轮的修改操作.否则结果不可预测.
/// </summary>
public class DictionaryEx<TKey, TValue> : Dictionary<TKey, TValue>
{
    /// <summary>
    /// Entries staged for removal, keyed like the main dictionary; Iterator takes them out of it.
    /// </summary>
    Dictionary<TKey, TValue> _destroyed = new Dictionary<TKey, TValue>();
    /// <summary>
    /// Entries staged for addition; Iterator moves them into the main dictionary.
    /// </summary>
    Dictionary<TKey, TValue> _added = new Dictionary<TKey, TValue>();

    /// <summary>
    /// 覆盖Dictionary中的Add方法
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public new void Add(TKey key, TValue value)
    {
        // Staging ignores the main dictionary, but the merge uses base.Add, which throws if the
        // key is already there.
        _added.Add(key, value);
    }

    /// <summary>
    /// 覆盖Dictionary的Remove方法
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public new bool Remove(TKey key)
    {
        // A staged add is simply dropped; a main entry is marked once, and removing it again
        // returns false.
        if (_added.ContainsKey(key))
        {
            _added.Remove(key);
            return true;
        }
        TValue value;
        if (base.TryGetValue(key, out value))
        {
            if (_destroyed.ContainsKey(key))
            {
                return false;
            }
            _destroyed.Add(key, value);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 覆盖Dictionary类中的ContainsKey方法
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public new bool ContainsKey(TKey key)
    {
        if (_destroyed.ContainsKey(key))
        {
            return false;
        }
        if (_added.ContainsKey(key))
        {
            return true;
        }
        return base.ContainsKey(key);
    }

    /// <summary>
    /// 覆盖Dictoinary中的ContainsValue
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public new bool ContainsValue(TValue value)
    {
        // Any staged removal holding the value makes this false, even if another key still holds
        // it.
        if (_destroyed.ContainsValue(value))
        {
            return false;
        }
        if (_added.ContainsValue(value))
        {
            return true;
        }
        return base.ContainsValue(value);
    }

    /// <summary>
    /// 遍历本字典
    /// </summary>
    public void Iterator(Action<TKey, TValue> call)
    {
        // Adds are merged first, then removals.
        foreach (var item in _added)
            base.Add(item.Key, item.Value);
        _added.Clear();
        foreach (var key in _destroyed.Keys)
            base.Remove(key);
        _destroyed.Clear();

        var it = base.GetEnumerator();
        try
        {
            while (it.MoveNext())
            {
                var item = it.Current;
                call(item.Key, item.Value);
            }
        }
        finally
        {
            // The enumerator is disposed even if the callback throws.
            it.Dispose();
        }
    }

    /// <summary>
    /// 元素数量
    /// </summary>
    public new int Count
    {
        get
        {
            // Example: 3 main entries, 1 staged add and 1 staged removal give 3.
            return base.Count + _added.Count - _destroyed.Count;
        }
    }

    /// <summary>
    /// 将整个字典 Clear（重置）
    /// </summary>
    public new void Clear()
    {
        _added.Clear();
        _destroyed.Clear();
        base.Clear();
    }

}
