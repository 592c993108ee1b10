using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// One editable parameter; the type string decides which backing field Value and GetValue use.
/// </summary>
[Serializable]
public class ConfigAssetItem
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
	private object valueObject; 		// includes nested Lists and Dictionaries
	private int valueInt;
	private double valueDouble;
	
	[SerializeField]
	private bool valueBool;     // Things the inspector can serialize...
	
	[SerializeField]
	private List<ConfigAssetItemGroup> groupItems;
	
	[SerializeField]
	private List<string> valueRadios;
	
	// METHODS
	public ConfigAssetItem ()
	{
		Id = string.Empty;
        Type = ConfigAssetItemType.String;		
		this.valueRadios = new List<string> ();
		this.groupItems = new List<ConfigAssetItemGroup> ();
	}

	// PROPERTIES
	public ConfigAssetItemType Type
	{
		get
		{
			return SecureEnum.Parse<ConfigAssetItemType>(typeof(ConfigAssetItemType), type, ConfigAssetItemType.String);
		}
		set
		{
			// Changing type reparses the stored text under the new type and clears radios and
			// group children, so set Type before filling them.
			if(this.type != value.ToString ())
			{

				this.type = value.ToString ();
				
				// Update the value to make sure it matches current type
				this.Value = this.valueString;
				
				// these only apply to certain types,
				// yet they cannot be unset by our inspector
				this.ValueRadios = null;
				// The setter only acts on null, where it empties the list; a non-null value is
				// ignored.
				this.GroupItems = null;
			}
		}
	}
	
	/// <summary>
	/// Note: "groupItems" belong to the master item,
	/// and are not to be copied over (yet)
	/// </summary>
	public List<ConfigAssetItemGroup> GroupItems
	{
		get
		{
			return this.groupItems;
		}
		set
		{
			// Removing things by hand?...
			if(value == null && this.groupItems != null)
			{
				this.groupItems.Clear ();
			}
			if(value == null)
			{
				this.groupItems = new List<ConfigAssetItemGroup> ();
			}
			// else //no need for changes										
		}
	}
	
	public List<string> ValueRadios
	{
		get
		{
			return this.valueRadios;
		}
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

			// Check and Group report the bool field; every other type reports the raw text.
			if(Type == ConfigAssetItemType.Check || Type == ConfigAssetItemType.Group)
			{
				returnObject = valueBool;
			}
			else
			{
				returnObject =  (valueString != null) ? valueString : string.Empty;
			}

			return returnObject;
		}
		set
		{
			string error = string.Empty;
			object returnObject = null;
			
			// The text form is always kept, so a failed parse can be retried later after a type
			// change.
			valueString = (value == null) ? string.Empty : value.ToString ();
			
			switch (Type)
			{
				case ConfigAssetItemType.String:
					returnObject = valueString;
				break;
				
				case ConfigAssetItemType.Decimal:
					if(double.TryParse(valueString, out valueDouble))
						returnObject = valueDouble;
					else
						error = string.Format ("Decimal not valid: {0}", valueString);
				break;
				
				case ConfigAssetItemType.Integer:
					if(int.TryParse(valueString, out valueInt))
						returnObject = valueInt;
					else
						error = string.Format ("Integer not valid: {0}", valueString);
				break;
				
				// A bool is taken as is; strings must read "true" or "false", and any other text
				// keeps the previous bool with no TypeError set.
				case ConfigAssetItemType.Check:					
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
				
				case ConfigAssetItemType.Radio:
					returnObject = valueString;
				break;
				
				case ConfigAssetItemType.Group:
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
			}
			
			// On a parse failure the raw string is stored, so GetValue<int> then yields 0.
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
		
		// Unity deserialization does not restore valueObject, so it is rebuilt from the serialized
		// text on first read.
		if(valueObject == null)
		{
			this.Value = valueString;
		}
		
		try
		{
			returnObject = (T) valueObject;
		}
		catch
		{
			returnObject = null;
		}

		return (returnObject != null) ? (T) returnObject : returnNullableObject;
	}
	
	/// <summary>
	/// We use this to remove a lot of code in the inspector, when we're
	/// creating new ConfigAssetItems from ConfigAssetItemGroups (not in this file)
	/// </summary>
	public void ConvertItemGroupToItem(ConfigAssetItemGroup itemGroup)
	{
		this.Id = itemGroup.Id;
		// Group and item type enums are matched by name; unmatched names become String.
		this.Type = SecureEnum.Parse<ConfigAssetItemType>(typeof(ConfigAssetItemType), itemGroup.Type.ToString(), ConfigAssetItemType.String);
		
		// Appended after Type is set, because setting Type clears the radios.
		valueRadios.AddRange(itemGroup.ValueRadios);
		
		this.Value = itemGroup.Value;
	}
}
