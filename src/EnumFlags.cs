/*
 * Two property attributes that each carry an optional enum name for an editor property drawer to
 * read; they hold no other logic.
 */
using UnityEngine;

public class EnumFlagAttribute : PropertyAttribute
{
	public string enumName;
	public EnumFlagAttribute() { }
	public EnumFlagAttribute(string name) => enumName = name;
}

public class EnumFlagsToggleAttribute : PropertyAttribute
{
	public string enumName;
	public EnumFlagsToggleAttribute() { }
	public EnumFlagsToggleAttribute(string name) => enumName = name;
}
