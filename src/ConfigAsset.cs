/*
 * Builds a lazily created singleton ScriptableObject from a JSON text read through TextAssetBundle
 * under the name in ASSETFILE_NAME. Instance creates the object and calls LoadFile, which hands
 * the text to LoadConfigFromAsset. That fills the data dictionary with the version fields of the
 * first "config" entry and rebuilds items from the "parameters" list of the second. Callers then
 * read typed parameters with GetValue or GetValue<T>, which go through FindItem and reach both
 * top-level items and the children of Group items whose own value is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

using UnityEngine;


[Serializable]
public class ConfigAsset : ScriptableObject
{
	// PRIVATE
	private const string PREFS_KEY_TEXT 		= "ConfigAsset";

	// ALL KEYS in the file
	private const string KEY_VERSION		    = "version";
	private const string KEY_VERSIONNAME		= "versionName";
	private const string KEY_VERSIONNUMBER		= "versionNumber";
	private const string KEY_VERSIONREVISION	= "versionRevision";
	private const string KEY_DEBUG				= "debug";

	// Extension
	private const string ASSET_PATH 						= "Resources";
    private const string ASSETFILE_NAME						= "ConfigAsset";
	private const string ASSETFILE_EXTENSION 				= ".txt";

	/// <summary>
	/// Shared singleton; it stays null until the first read of Instance.
	/// </summary>
	private static ConfigAsset instance;


	// Parsed from the data source file
	private Platforms? currentPlatform;
	/// <summary>
	/// Version metadata keyed by the KEY_ constants; each setter stores its value as given (boxed
	/// enum, string, int or bool), so getters must cope with the stored type or with the key being
	/// absent.
	/// </summary>
	private IDictionary data;

	/// <summary>
	/// Top-level parameters in file order; children of Group parameters live inside each item's
	/// GroupItems, not here.
	/// </summary>
	private List<ConfigAssetItem> items;


	public ConfigAsset ()
	{
		// Allocated here so Items, Count and the version properties can be used even when no file
		// text was loaded.
		data = new Dictionary<object, object> ();
		items = new List<ConfigAssetItem> ();
	}

	// PROPERTIES
	public static ConfigAsset Instance
	{
		get
		{
			if (instance == null)
			{
				instance = ScriptableObject.CreateInstance<ConfigAsset>();
                // instance is assigned before LoadFile runs, so the Instance reads inside
                // LoadConfigFromAsset return this same object instead of creating another one.
                instance.LoadFile();
			}
			return instance;
		}
	}

	private void LoadParametersList(IList parametersList)
	{
		// Appends to Instance.items without clearing and reads no "group" list; every entry must
		// carry id, type, value and an "elements" list, since a missing key throws and iterating a
		// null IList throws.
		foreach(object item in parametersList)
		{
			Dictionary<string, object> entryDict = (Dictionary<string, object>)item;

			string id		= (string)entryDict["id"];
			string type		= (string)entryDict["type"];
			string value	= entryDict["value"].ToString ();
			
			ConfigAssetItem configItem = new ConfigAssetItem ();

			configItem.Id		= id;
			configItem.Value 	= value;			
			configItem.Type		= SecureEnum.Parse<ConfigAssetItemType>(typeof(ConfigAssetItemType), type, ConfigAssetItemType.String);

			IList elements = entryDict["elements"] as IList;
			List<string> allRadios = new List<string> ();
			foreach(string radio in elements)
			{
				allRadios.Add(radio);
			}
			configItem.ValueRadios.AddRange(allRadios);

			Instance.items.Add(configItem);
		}
	}

	public int Count
	{
		get
		{
			// An empty list also reports 0; only a null list takes the fallback branch.
			return (Items != null) ? Items.Count : 0;
		}
		set
		{
			// Resizes the list to the requested size: with 5 items, setting 3 removes the last
			// two, setting 7 appends two blank items (empty Id, String type), and -2 is clamped to
			// 0 and clears the list.
			if (value < 0)
				value = 0;	// clamp it
			while (Items.Count > value) 
				Items.RemoveAt(Count - 1);
			while (Items.Count < value) 
			{
				ConfigAssetItem item = new ConfigAssetItem ();
				Items.Add (item);
			}
		}
	}

	public Platforms CurrentPlatform
	{
		get
		{
			// Worked out from Application.platform once and cached in the nullable field for later
			// reads.
			if (currentPlatform == null)
			{
				switch(Application.platform)
				{
				case RuntimePlatform.Android:
					currentPlatform = Platforms.and;
					break;
				case RuntimePlatform.IPhonePlayer:
					currentPlatform = Platforms.ios;
					break;
				case RuntimePlatform.WP8Player:
					currentPlatform = Platforms.wp8;
					break;
				case RuntimePlatform.OSXWebPlayer:
					currentPlatform = Platforms.web;
					break;
				case RuntimePlatform.WindowsWebPlayer:
					currentPlatform = Platforms.web;
					break;
				// Any platform not listed, such as the editor, is treated as Platforms.and.
				default:
					currentPlatform = Platforms.and;
					break;
				}
			}
			return currentPlatform.Value;
		}
	}

	public ConfigAssetVersion Version 
	{
		get 
		{
			// LoadConfigFromAsset stores a boxed ConfigAssetVersion, which is returned as is; any
			// other stored value is parsed from its text with release passed as the fallback, and
			// a missing value is parsed from an empty string.
			object versionValue = SecureDictionaryAccesor.GetValueRaw (data, KEY_VERSION, null);

			if (versionValue == null)
				versionValue = string.Empty;

			return (versionValue is ConfigAssetVersion) ? (ConfigAssetVersion)versionValue : SecureEnum.Parse<ConfigAssetVersion>(typeof(ConfigAssetVersion), versionValue.ToString (), ConfigAssetVersion.release);
		}
		set 
		{
			data[KEY_VERSION] = value;
		}
	}		
	
	public string VersionName 
	{
		get 
		{
			return SecureDictionaryAccesor.GetValue<string> (data, KEY_VERSIONNAME, string.Empty);
		}
		set 
		{
			data[KEY_VERSIONNAME] = value;
		}
	}
	
    public int VersionNumber
    {
        get
        {
            return SecureDictionaryAccesor.GetValue<int> (data, KEY_VERSIONNUMBER, 0);
        }
        set
        {
            data[KEY_VERSIONNUMBER] = value;
        }
    }

	public string VersionRevision
	{
		get 
		{
			return SecureDictionaryAccesor.GetValue<string> (data, KEY_VERSIONREVISION, string.Empty);
		}
		set 
		{
			data[KEY_VERSIONREVISION] = value;
		}
	}

	public bool Debug
	{
		get 
		{
			return SecureDictionaryAccesor.GetValue<bool> (data, KEY_DEBUG, false);
		}
		set 
		{
			data[KEY_DEBUG] = value;
		}
	}
	
	public List<ConfigAssetItem> Items
	{
		get
		{
			return items;
		}
	}

	public string VersionNameFull 
	{
		get 
		{
			StringBuilder fullName = new StringBuilder ();
			// Example: VersionName "Game", VersionNumber 12 and revision "r4" give "Game.12" for a
			// release build and "Game.12.r4" otherwise; an empty revision adds nothing.
			fullName.AppendFormat("{0}.{1}", VersionName, VersionNumber);
			if(Version != ConfigAssetVersion.release && !string.IsNullOrEmpty (VersionRevision))
				fullName.AppendFormat(".{0}", VersionRevision);
			
			return fullName.ToString();
		}
	}

	public string VersionNameDetailed 
	{
		get 
		{
			StringBuilder detailedName = new StringBuilder (VersionNameFull);
			
			// Non-release builds get a space and the enum name of Version appended after the full
			// name.
			if(Version != ConfigAssetVersion.release)
				detailedName.AppendFormat(" {0}", Version);
			
			return detailedName.ToString();
		}
	}

	// METHODS
	public object GetValue (string id)
	{
		object returnedValue = null;
		ConfigAssetItem configItem = this.FindItem (id);
		
		if (configItem != null)
		{
			returnedValue = configItem.GetValue();
		}
		
		return returnedValue;
	}

	public T GetValue<T> (string id)
	{
		// An unknown id or a stored value of another type yields default(T): an Integer item holds
		// a boxed int, so GetValue<double> on it gives 0 because unboxing an int as double fails
		// inside ConfigAssetItem.GetValue<T>.
		T returnedValue = default(T);
		ConfigAssetItem configItem = this.FindItem (id);
		
		if (configItem != null)
		{
			returnedValue = configItem.GetValue<T>();
		}
		
		return returnedValue;
	}
	
	private ConfigAssetItem FindItem(string id)
	{
		ConfigAssetItem item = new ConfigAssetItem();
		// Exact, case-sensitive match on top-level items first, Group items included; id must not
		// be null, since id.Equals is called on it.
		item = items.Find (
			delegate (ConfigAssetItem itemCandidate)
			{
				return (id.Equals(itemCandidate.Id));
			}
		);
		
		if (item == null) 
		{
			// Only Group items whose boolean value is true are searched: a group whose value text
			// is "true" qualifies, while "yes" fails bool parsing, stays stored as a string and
			// reads back as false.
			List<ConfigAssetItem> groupedItems = new List<ConfigAssetItem>();
			
			groupedItems = items.FindAll (
				delegate(ConfigAssetItem itemCandidate)
				{
					const bool KEY_GROUP_HEADERDISPLAYED = true;
					
					return (itemCandidate.Type == ConfigAssetItemType.Group && itemCandidate.GetValue<bool>() == KEY_GROUP_HEADERDISPLAYED);
				}
			);
			
			foreach (ConfigAssetItem groupedItem in groupedItems)
			{
				// Groups are checked in list order, and the first group holding a child with this
				// id wins.
				ConfigAssetItemGroup itemGroup = groupedItem.GroupItems.Find (
					delegate(ConfigAssetItemGroup obj) 
					{
						return (id.Equals(obj.Id));
					}
				);
				
				// The child is copied into a new ConfigAssetItem, so changes made to the returned
				// item do not reach the group's own child; when this group has no match, the blank
				// candidate's empty Id fails the comparison for any non-empty id and the search
				// moves on.
				ConfigAssetItem itemCandidate = new ConfigAssetItem ();
				if (itemGroup != null)
					itemCandidate.ConvertItemGroupToItem (itemGroup);
				
				if (itemCandidate.Id.Equals(id))
					return itemCandidate;
			}
		}
		
		return item;
	}
	
	public void LoadFile()
	{
		// LoadConfigFromAsset parses whatever text this lookup returns into Instance.
		string configObjectsText = TextAssetBundle.Instance.GetCachedText(ASSETFILE_NAME);
        LoadConfigFromAsset(configObjectsText);
	}

	private void LoadConfigFromAsset (string configObjectsText)
	{
		// Null or empty text leaves data and items as they were.
		if (!string.IsNullOrEmpty(configObjectsText))
		{
			Dictionary<string, object> jsonConfig = MiniJSON.JsonDecode(configObjectsText) as Dictionary<string, object> ;
		
            // Expected shape: a "config" list whose first entry holds the version fields and whose
            // second holds a "parameters" list; a missing key or a shorter list throws.
            IList config_obj = jsonConfig["config"] as IList;
				 
          
            Dictionary<string, object> config_item0 = (Dictionary<string, object>) config_obj[0];
            // The version text is parsed here with release as fallback; the other fields are read
            // with their own typed defaults.
            Instance.Version                        = SecureEnum.Parse<ConfigAssetVersion>(typeof(ConfigAssetVersion), config_item0[KEY_VERSION] as string, ConfigAssetVersion.release);
            Instance.VersionName                    = SecureDictionaryAccesor.GetValue<string> (config_item0, KEY_VERSIONNAME, string.Empty);
            Instance.VersionNumber                  = SecureDictionaryAccesor.GetValue<int> (config_item0, KEY_VERSIONNUMBER, 0);
            Instance.VersionRevision                = SecureDictionaryAccesor.GetValue<string> (config_item0, KEY_VERSIONREVISION, string.Empty);
            Instance.Debug                          = SecureDictionaryAccesor.GetValue<bool> (config_item0, KEY_DEBUG, false);

            Dictionary<string, object> config__parameters = (Dictionary<string, object>) config_obj[1];
            IList parameters_obj = config__parameters["parameters"] as IList;
            // Cleared first so reloading replaces the parameters rather than appending to them.
            Instance.items.Clear();

            foreach(object item in parameters_obj)
            {
                Dictionary<string, object> entryDict = (Dictionary<string, object>)item;

                string id       = (string)entryDict["id"];
                string type     = (string)entryDict["type"];
                string value    = entryDict["value"].ToString();
                
                ConfigAssetItem configItem = new ConfigAssetItem ();

                configItem.Id       = id;
                configItem.Value    = value;
                // Setting Type after Value matters: the Type setter re-runs the Value setter on
                // the stored text, so "5" first stored as a String is re-parsed into a boxed int
                // for an Integer; it also empties ValueRadios and GroupItems, so these are filled
                // only afterwards.
                configItem.Type     = SecureEnum.Parse<ConfigAssetItemType>(typeof(ConfigAssetItemType), type, ConfigAssetItemType.String);

                // Group entries read their children from "group" instead of "elements"; each child
                // needs id, type, value and an "elements" list of its own.
                if(configItem.Type == ConfigAssetItemType.Group)
                {
                    IList groupitems = entryDict["group"] as IList;

                    foreach(object groupitem in groupitems)
                    {
                        Dictionary<string, object> groupEntryDict = (Dictionary<string, object>)groupitem;
                        string idInGroup       = (string)groupEntryDict["id"];
                        string typeInGroup     = (string)groupEntryDict["type"];
                        string valueInGroup    = groupEntryDict["value"].ToString();

                        ConfigAssetItemGroup itemInGroup = new ConfigAssetItemGroup ();

                        itemInGroup.Id       = idInGroup;
                        itemInGroup.Value    = valueInGroup;
                        // Children use ConfigAssetItemTypeInGroup, with String as the parse
                        // fallback.
                        itemInGroup.Type     = SecureEnum.Parse<ConfigAssetItemTypeInGroup>(typeof(ConfigAssetItemTypeInGroup), typeInGroup, ConfigAssetItemTypeInGroup.String);

                        List<string> radios = new List<string> ();
                        foreach(string radio in groupEntryDict["elements"] as IList)
                        {
                            radios.Add(radio);
                        }
                        itemInGroup.ValueRadios.AddRange(radios);

                        configItem.GroupItems.Add(itemInGroup);
                    }
                    
                }else{

                    List<string> radios = new List<string> ();

                    foreach(string radio in entryDict["elements"] as IList)
                    {
                        radios.Add(radio);
                    }

                    configItem.ValueRadios.AddRange(radios);
                }

                Instance.items.Add(configItem);
            }
		}     
	}


	public void SaveChangesFile()
	{
	}
	
	/// <summary>
	/// Turns group children back into dictionaries with the same keys the loader reads; type is
	/// stored as the enum value rather than its text, and elements as the child's own list.
	/// </summary>
	private List<object> SaveParametersGroup (List<ConfigAssetItemGroup> items)
	{
		List<object> toSave = new List<object> ();
		for(int i = 0; i < items.Count; i++)
		{
			Dictionary<string, object> entryDict = new Dictionary<string, object>();
			
			entryDict.Add("id", items[i].Id);
			entryDict.Add("type", items[i].Type);
			entryDict.Add("value" ,items[i].Value);
			entryDict.Add("elements",items[i].ValueRadios);
			
			toSave.Add(entryDict);
		}
		
		return toSave;
	}
}
