/*
 * TableUtils.Copy copies each field marked with TableMemberAttribute from one table object to
 * another by reflection; the attribute stores an index and two flags.
 */
using System;
using UnityEngine;
using System.Reflection;
using hcore;

public class TableUtils
{
	public static void Copy(Table src , Table dst ){
		// Only fields declared on src's own runtime type are copied, not inherited ones, and dst
		// must be of that type or a subclass for SetValue to succeed.
		foreach(FieldInfo f in src.GetType().GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)){
			foreach(Attribute attri in f.GetCustomAttributes(false)){
				if(attri.GetType() == typeof(TableMemberAttribute)){
					f.SetValue(dst,f.GetValue(src));
				}
			}
		}
	}
}

[AttributeUsage(AttributeTargets.Field,AllowMultiple = false,Inherited = false)]
public class TableMemberAttribute : System.Attribute
{
	public int index = 0;
	public bool isKey = false;
	public bool isIndex = false;
	public TableMemberAttribute(int index,bool isKey,bool isIndex = false)
	{
		this.index = index;
		this.isKey = isKey;
		this.isIndex = isIndex;
	}
}
