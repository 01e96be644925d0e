/*
 * Attribute that stores one value, passed to its constructor, in a public field.
 */
using System;

public class EnsurePrefabValue : Attribute
{
	public EnsurePrefabValue(object defaultValue)
	{
		this.defaultValue = defaultValue;
	}
	
	public object defaultValue;
}
