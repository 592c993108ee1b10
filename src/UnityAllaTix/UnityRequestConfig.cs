/*
 * Polls a remote settings server once a minute for per-ad-type configuration and stores it under
 * keys of the form adType + "_" + field. StartService creates a thread-pool timer that runs
 * RequestConfig at once and then every 60 seconds. The request's async callback, KeepConfigData,
 * reads the reply, and parseXml writes four fields for each ad-type node it finds. The static
 * getters read the same keys back from PlayerPrefs.
 */
using UnityEngine;
using System.Net;
using System;
using UnityAllaTix;
using UnityAllaTix.XML;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using AllaTixSDK;

namespace UnityAllaTix
{
	public class UnityRequestConfig
	{
		
		/// <summary>
		/// 1000 ms × 60 = 60 000 ms, the timer period.
		/// </summary>
		private const int INTERVAL_REQUEST = 1000 * 60;
		
		private const string SEPARATOR_TYPE = ",";
		private const string SEPARATOR_SIZE = "x";
		
		//url main server
		private const string URL_CONFIG = "http://settings.example";
		
		//Xml node data
		private static string XML_HEAD		 		= "notification";
		private static string XML_SUBHEAD		 	= "config";
	
		private static string XML_ROOTURL 	 		= "rooturl";
		private static string XML_FORMAT 	 		= "format";
		private static string XML_FORMATHD 	 		= "formatHD";
		private static string XML_REVERSE 	 		= "reverse";
		
		//PlayerPrefs
		private static string PREF_LASTUPDATE 		= "lastupdate";
	
		private static string PREF_ROOTURL 		 	= "rooturl";
		private static string PREF_FORMAT 		 	= "format";
		private static string PREF_FORMATHD	     	= "formatHD";
		private static string PREF_REVERSE		 	= "reverse";
		
		public static string GetLastUpdateRequest()
		{
			return PlayerPrefs.GetString( PREF_LASTUPDATE );
		}

		/// <summary>
		/// Keys are built as adType + "_" + field, so "banner" gives "banner_rooturl"; SetAdConfig
		/// uses the same scheme, and a key never written reads as an empty string.
		/// </summary>
		public static string GetPrefRootUrl(string adType)
		{
			return PlayerPrefs.GetString( adType + "_" + PREF_ROOTURL );
		}
		
		public static string GetPrefFormat (string adType )
		{
			return PlayerPrefs.GetString( adType + "_" + PREF_FORMAT );
		}
		
		public static string GetPrefFormatHD(string adType)
		{
			return PlayerPrefs.GetString( adType + "_" + PREF_FORMATHD );
		}

		public static string GetPrefReverse (string adType)
		{
			return PlayerPrefs.GetString( adType + "_" + PREF_REVERSE );
		}
		
		public static void SetLastUpdateRequest( string lastUpdate )
		{
			PlayerPrefs.SetString( PREF_LASTUPDATE, lastUpdate );
			PlayerPrefs.Save();
		}

		private static void SetAdConfig(string adType, string rootUrl, string format, string formatHD, string reverse)
		{
				string at = adType + "_";
				AllaTix.Instance().SavePlayerPrefs( at + PREF_ROOTURL, 	rootUrl );
				AllaTix.Instance().SavePlayerPrefs( at + PREF_FORMAT,   	format );
				AllaTix.Instance().SavePlayerPrefs( at + PREF_FORMATHD, 	formatHD );
				AllaTix.Instance().SavePlayerPrefs( at + PREF_REVERSE,  	reverse );
		}

		// Held here so that the timer is not collected while the service runs.
		private static Timer timer;

		/// <summary>
		/// A due time of 0 starts the first request at once. The array order must match the
		/// unpacking in RequestConfig(object): uniqueId comes first, even though this method takes
		/// developerId first.
		/// </summary>
		public static void StartService(string developerId, string uniqueId, string appId, string country)
		{
			TimerCallback timerDelegate = new TimerCallback( RequestConfig );
			string[] args = { uniqueId, developerId, appId, country };
			timer = new Timer(timerDelegate, args, 0, INTERVAL_REQUEST);	
		}
	
		private static void RequestConfig(string uniqueId, string developerId, string appId, string country)
		{	
			AsyncCallback callbackGetData = new AsyncCallback( KeepConfigData );
			string url = GetConfigUrl(developerId, uniqueId, appId, country);
			UnityAllaTixUtilities.GetUrl( url, callbackGetData );
		}

		private static void RequestConfig( object info )
		{
			string[] data = (string []) info;
			// Unpacks the state array built in StartService, where index 0 is uniqueId and index 1
			// is developerId.
			RequestConfig( data[0], data[1], data[2], data[3] );
		}
		
		private static string GetConfigUrl(string developerId, string uniqueId, string appId, string country)
		{
			// The current time, such as "&time=14:05:09", makes each minute's URL differ.
			string date = "&time=" + System.DateTime.Now.ToString("HH:mm:ss");
			// developerId is sent as userId and uniqueId as device_id.
			string result = URL_CONFIG + "?os=unity&version=" + UnityObdanoAd.VERSION
						  + "&userId=" + developerId
						  + "&device_id=" + uniqueId
						  + "&idApp=" + appId
						  + "&country=" + country
						  + date;
			return result;
		}
		
		private static void KeepConfigData(IAsyncResult result) 
		{
			Debug.Log("KeepConfigData");
			// This runs on a pool thread, where an exception would end the process: a failed
			// request is logged and the next tick of the timer asks again.
			try
			{
				// AsyncState must be the WebRequest that started the call, as passed by
				// UnityAllaTixUtilities.GetUrl.
				WebResponse response = ((WebRequest) result.AsyncState).EndGetResponse(result);
				string str = UnityAllaTixUtilities.StreamToString( response.GetResponseStream() );
				parseXml( str );
			}
			catch (WebException e)
			{
				Debug.LogWarning("KeepConfigData: " + e.Message);
			}
		}
		
		private static void parseXml(string content)
		{
			// An empty body is ignored, so the stored values stay as they were.
			if( content != string.Empty )
			{
				Xml xml = new Xml( content );
				foreach ( string adType in UnityObdanoAd.adTypes.Values )
				{
					// A bare name matches every node of that name at any depth, so several nodes
					// for one ad type each write in turn and the last one read wins.
					foreach(XmlNode node in xml.GetNodes( adType ))
					{
						// Initialize dictionary to correctly modify empty keys
						// in case of empty XML notification
                        Dictionary<string, string> templateParams = new Dictionary<string, string>()
                        {
                            {XML_ROOTURL, 	string.Empty},
                            {XML_FORMAT,	string.Empty},
                            {XML_FORMATHD,	string.Empty},
                            {XML_REVERSE,	string.Empty}
                        };						
						
						// Retrieve data from the XML nodes and add it to the knon KeyValuePairs
						foreach (XmlNode child in node.Children)
						{
							// Children with other names are ignored. Any of the four fields
							// missing from the node is saved as an empty string, so an older value
							// does not survive; for example, a node with only rooturl and format
							// stores "" for formatHD and reverse.
							if( templateParams.ContainsKey( child.NodeName ) )
							{
								// Content is the child's full text, including the text of any
								// nested elements.
								templateParams[child.NodeName] = child.Content;
							}
						}
						
                        SetAdConfig( adType, templateParams[XML_ROOTURL],
											 templateParams[XML_FORMAT],
											 templateParams[XML_FORMATHD],
											 templateParams[XML_REVERSE] );
					}      
				}
			}
		}
	}
	
}
