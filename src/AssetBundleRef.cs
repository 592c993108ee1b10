using System;
using UnityEngine;

/// <summary>
/// Mutable record of one remote bundle; State moves UNLOADED, LOADING, then LOADED or ERROR, and
/// Unload returns it to UNLOADED.
/// </summary>
public class AssetBundleRef
{
	// Enum to hold the state of the downloaded AssetBundle instance.
	public enum assetBundleState_t
	{
		UNLOADED		= 0	,
		LOADING			= 1	,
		LOADED			= 2	,
		ERROR			= 3	
	}
	
	// Holds the Prog ID.
	private string progId;
	
	// Holds the URL of the data file.
	private string url;
	
	// Holds the asset bundle's version.
	private int    version;
	
	// Holds the current state of the Asset Bundle instance.
	private assetBundleState_t state;
	
	// Holds a reference to the downloaded Asset Bundle instance.
	private AssetBundle bundleRef;
	
	// Constructor
	public AssetBundleRef(string progIdIn, string strUrlIn, int intVersionIn)
	{
		progId = progIdIn;
		url = strUrlIn;
		version = intVersionIn;
		
		// New refs start unloaded with no bundle, so the first GetAsset triggers a download.
		state = assetBundleState_t.UNLOADED;
		bundleRef = null;
	}
	
	// ProgId
	public string ProgId
	{
	  get 
	  {
		return this.progId;
	  }
	  set 
	  {
		this.progId = value;
	  }
	}
	
	// Url
	public string Url
	{
	  get
	  {
		return this.url;
	  }
	  set 
	  {
		this.url = value;
	  }
	}
	
	// Version
	public int Version
	{
	  get
	  {
		return this.version;
	  }
	  set 
	  {
		this.version = value;
	  }
	}
	
	// State
	public assetBundleState_t State
	{
	  get
	  {
		return this.state;
	  }
	  set 
	  {
		this.state = value;
	  }
	}
	
	// BundleRef
	public AssetBundle BundleRef
	{
	  get
	  {
		return this.bundleRef;
	  }
	  set 
	  {
		this.bundleRef = value;
	  }
	}
}
