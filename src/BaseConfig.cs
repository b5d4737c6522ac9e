/*
 * Base for singleton config classes that read XML: LoadXml(string) walks each first-level child of
 * the root and hands its attribute table to AddOneConfig, which subclasses override to take one
 * entry. The rest are typed readers over three XML APIs: Mono.Xml attribute tables, System.Xml
 * attribute collections and child nodes, and LINQ to XML elements. Each reader falls back to a
 * default when the key is absent.
 */
using FrameWork;
using System;
using hcore;
using System.Security;
using System.Collections;
using System.Xml;
using System.Xml.Linq;
using Mono.Xml;

public class BaseConfig <T> : Singleton<T >
{
	protected System.Action _OnloadXml  = null; 

	/// <summary>
	/// Only stores the callback in _OnloadXml; this overload neither loads text nor invokes it.
	/// </summary>
	public virtual void LoadXml(Action action = null)
	{
		_OnloadXml = action;
	}

	protected virtual void LoadXml(string text )
	{
		SecurityParser parser = new SecurityParser();


		parser.LoadXml(text);

		SecurityElement securityElement = parser.ToXml();             //根节点

		if (securityElement.Children != null)
		{
			foreach (SecurityElement elem in securityElement.Children)      //一级目录
			{   
				// A false return logs the whole XML text and moves on to the next element, so one
				// bad entry does not stop the rest.
				if (!AddOneConfig(elem.Attributes))
				{
					hcore.LogSystem<FrameworkLog>.Error("ConfigManager LoadXml ERROR " + text);
				}
			}
		}
 
	}

	protected virtual bool AddOneConfig( Hashtable attributes)
	{
		return true ;
	}


	protected int GetInt( Hashtable attributes, string key, int defaultVal=0)
	{
		int ret = defaultVal;
		if ( attributes.ContainsKey( key ) )
		{
			
			// int.TryParse sets ret to 0 when it fails, so a present key with unparseable text
			// gives 0, not defaultVal; GetFloat behaves the same way.
			int.TryParse( attributes [ key ].ToString(), out ret);
		}
		return ret;
	}

	protected string GetString(Hashtable attributes, string key, string defaultVal="")
	{
		if ( attributes.ContainsKey( key ) )
		{
			return attributes [ key ].ToString();
		}
		return defaultVal;
	}

	protected float GetFloat( Hashtable attributes, string key, float defaultVal=0f)
	{
		float ret = defaultVal;
		if ( attributes.ContainsKey( key ) )
		{
			float.TryParse( attributes [ key ].ToString(), out ret);
		}
		return ret;
	}





	protected int GetInt(XmlAttributeCollection attributes, string key,int defValue = 0)
	{
		int value = 0;
		// A missing attribute yields defValue as text, which parses back to defValue; a present
		// but unparseable one gives 0.
		int.TryParse ( GetString(attributes,key,defValue.ToString()) ,out value);
		return value;
	}
	
	protected string GetString(XmlAttributeCollection attributes, string key,string defValue = "")
	{
		XmlAttribute attribute = attributes [key];
		if (attribute != null) {
			return attribute.Value;
		}
		return defValue;
	}
	protected float GetFloat(XmlAttributeCollection attributes, string key,float defValue = 0)
	{
		float  value = 0;
		float.TryParse ( GetString(attributes,key,defValue.ToString()),out value);
		return value;
	}

	protected void GetChildNodeValue(XmlNode node,string childName,out int res,int defValue = 0)
	{
		res = defValue;
		string value;
		if (GetChildNodeValue (node, childName, out value)) {
			int.TryParse(value,out res);
		}
	}
	
	protected void GetChildNodeValue(XmlNode node,string childName,out float res,float defValue = 0)
	{
		res = defValue;
		string value;
		if (GetChildNodeValue (node, childName, out value)) {
			float.TryParse(value,out res);
		}
	}
	/// <summary>
	/// The text is read as an integer and any nonzero value counts as true: "2" gives true, while
	/// "true" fails to parse and gives false.
	/// </summary>
	protected void GetChildNodeValue(XmlNode node,string childName,out bool res,bool defValue = false)
	{
		res = defValue;
		string value;
		if (GetChildNodeValue (node, childName, out value)) {
			int v = 0;
			int.TryParse(value,out v);
			res = (v!=0);
		}
	}
	protected bool GetChildNodeValue(XmlNode node,string childName,out string  res,string defValue = "")
	{
		// SelectSingleNode treats childName as an XPath relative to node and returns the first
		// match; with no match, res is defValue and the result is false.
		XmlNode childNode = node.SelectSingleNode (childName);
		if (childNode == null) {
			res = defValue;
			return false;
		}
		res = childNode.InnerText;
		return true;
	}







	protected V Get<V>(XElement ele, string key, V defaultVal)
	{
		XAttribute attribute = ele.Attribute(key);
		if (attribute == null) return defaultVal;
		
		// Only the listed types are parsed; for any other V, such as an enum, the default comes
		// back even when the attribute exists. A value that fails to parse also leaves defaultVal
		// as it was, and the cast through object lets the parsed value be returned as V.
		if (typeof(V) == typeof(bool))
		{
			bool value = false;
			if (bool.TryParse(attribute.Value, out value))
				defaultVal = (V)(object)value;
		}
		else if (typeof(V) == typeof(byte))
		{
			byte value = 0;
			if (byte.TryParse(attribute.Value, out value))
				defaultVal = (V)(object)value;
		}
		else if (typeof(V) == typeof(short))
		{
			short value = 0;
			if (short.TryParse(attribute.Value, out value))
				defaultVal = (V)(object)value;
		}
		else if (typeof(V) == typeof(int))
		{
			int value = 0;
			if (int.TryParse(attribute.Value, out value))
				defaultVal = (V)(object)value;
		}
		else if (typeof(V) == typeof(long))
		{
			long value = 0;
			if (long.TryParse(attribute.Value, out value))
				defaultVal = (V)(object)value;
		}
		else if (typeof(V) == typeof(float))
		{
			float value = 0;
			if (float.TryParse(attribute.Value, out value))
				defaultVal = (V)(object)value;
		}
		else if (typeof(V) == typeof(double))
		{
			double value = 0;
			if (double.TryParse(attribute.Value, out value))
				defaultVal = (V)(object)value;
		}
		else if (typeof(V) == typeof(string))
		{
			defaultVal = (V)(object)attribute.Value;
		}
		
		return defaultVal;
	}
}
