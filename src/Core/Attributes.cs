using System;

/// <summary>
/// Marks a static method that InitOnLoadMethodManager runs when the engine loads.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
public class InitOnLoadAttribute : Attribute
{
}

/// <summary>
/// Editor hint: the field is shown but not edited by hand.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ReadOnlyAttribute : Attribute
{
}

/// <summary>
/// Editor hint: the field is not shown.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class InVisiableAttribute : Attribute
{
}

/// <summary>
/// Marks a class whose static instance is chosen at load time.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class SingltonClassAttribute : Attribute
{
}

public enum DEVICE_CLASSIFY
{
	LOW,
	MIDDLE,
	HIGH,
}

public enum MEMORY_CLASSIFY
{
	LOW,
	HIGH,
}
