/*
 * Holds one child parameter of a Group item, keeping the raw text in valueString and a value
 * parsed for its type in valueObject. Setting Type re-parses the stored text and clears
 * ValueRadios, and GetValue<T> parses lazily when valueObject is empty.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class ConfigAssetItemGroup
{
	// VARS
	// PUBLIC
	[SerializeField]
	public string Id;
	
	[SerializeField]
	private string type;
	[SerializeField]
	public string TypeError;
	
	[SerializeField]
	private string valueString; 		// Things the inspector can serialize...
	/// <summary>
	/// Has no SerializeField attribute, so it can be null while valueString is set;
	/// GetValue&lt;T&gt; rebuilds it from the text in that case.
	/// </summary>
	private object valueObject; 		// includes nested Lists and Dictionaries
	private int valueInt;
	private double valueDouble;
	
	[SerializeField]
	private bool valueBool;     // Things the inspector can serialize...
	
	[SerializeField]
	private List<string> valueRadios;
	
	// METHODS
	public ConfigAssetItemGroup ()
	{
		Id = string.Empty;
        Type = ConfigAssetItemTypeInGroup.String;
		this.valueRadios = new List<string> ();
	}
	
	// PROPERTIES
	public ConfigAssetItemTypeInGroup Type
	{
		get
		{
			return SecureEnum.Parse<ConfigAssetItemTypeInGroup>(typeof(ConfigAssetItemTypeInGroup), type, ConfigAssetItemTypeInGroup.String);
		}
		set
		{
			// Acts only when the type actually changes; radios are cleared, so add them after
			// setting Type.
			if(this.type != value.ToString ())
			{
				this.type = value.ToString ();
				
				// Update the value to make sure it matches current type
				this.Value = this.valueString;
				
				// these only apply to certain types,
				// yet they cannot be unset by our inspector
				this.ValueRadios = null;
			}
		}
	}

	public List<string> ValueRadios
	{
		get
		{
			return this.valueRadios;
		}
		// A non-null assignment is ignored; null empties the current list in place, so holders of
		// the old reference see it empty, then installs a new list.
		set
		{
			// Removing things by hand?...
			if(value == null && this.valueRadios != null)
			{
				this.valueRadios.Clear ();
			}
			if(value == null) // remove RADIO list
			{
				this.valueRadios = new List<string> ();
			}
			// else //no need for changes										
		}
	}

	public object Value
	{
		get
		{
			object returnObject = null;
			// Only Check returns the bool; Decimal and Integer return their original text, not the
			// parsed number.
			if(Type == ConfigAssetItemTypeInGroup.Check)
			{
				returnObject = valueBool;
			}
			else
			{
				returnObject = (valueString != null) ? valueString : string.Empty;
				
			}
			
			return returnObject;
		}
		set
		{
			string error = string.Empty;
			object returnObject = null;
			
			valueString = (value == null) ? string.Empty : value.ToString ();
			
			// Example: "3.5" as Decimal stores a boxed double; "abc" as Integer sets TypeError and
			// keeps the text; "yes" as Check fails bool parsing without an error, sets valueBool
			// false and keeps the text.
			switch (Type)
			{
			case ConfigAssetItemTypeInGroup.String:
				returnObject = valueString;
				break;
				
			case ConfigAssetItemTypeInGroup.Decimal:
				if(double.TryParse(valueString, out valueDouble))
					returnObject = valueDouble;
				else
					error = string.Format ("Decimal not valid: {0}", valueString);
				break;
				
			case ConfigAssetItemTypeInGroup.Integer:
				if(int.TryParse(valueString, out valueInt))
					returnObject = valueInt;
				else
					error = string.Format ("Integer not valid: {0}", valueString);
				break;
				
			case ConfigAssetItemTypeInGroup.Check:
				if(value is bool)
				{
					valueBool = (bool) value;
					returnObject = value;
				}
				else if(bool.TryParse(valueString, out valueBool))
				{
					returnObject = valueBool;
				}
				break;
				
			case ConfigAssetItemTypeInGroup.Radio:
				returnObject = valueString;
				break;
			}
			
			if (returnObject != null)
				valueObject = returnObject;
			else
				valueObject = valueString;
			
			this.TypeError = error;
		}
	}
	
	// METHODS
	public object GetValue ()
	{
		return this.valueObject;
	}
	
	public T GetValue<T> ()
	{
		object returnObject = null;
		T returnNullableObject = default(T);
		
		// valueObject is null until Value has been set, so it is built from the text here first.
		if(valueObject == null)
		{
			this.Value = valueString;
		}
		
		try
		{
			// The cast must match the stored boxed type exactly: an Integer child read as
			// GetValue<double>() throws here and falls back to 0.
			returnObject = (T) valueObject;
		}
		catch
		{
			returnObject = null;
		}
		
		return (returnObject != null) ? (T) returnObject : returnNullableObject;
	}
}
