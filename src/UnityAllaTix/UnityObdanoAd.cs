/*
 * Holds the ad account settings in static fields shared by all instances. The constructor sets
 * them, fills the ad type table, writes them to PlayerPrefs and then starts the config service
 * with the same values. Each property getter falls back to PlayerPrefs when its field is empty, so
 * values saved in an earlier run can be read before any instance is constructed. GetBannerAd fills
 * the first UnityAdBanner under a given object with fixed ad data and shows it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UnityAllaTix
{ 
	public class UnityObdanoAd{

		private const string AD_LANDING	= "landing";
		private const string AD_WEB = "web";
		private const string AD_DIALOG = "dialog";
		private const string AD_IMAGE = "interstitial";
		private const string AD_OVERLAY	= "overlay";
		private const string AD_VIDEO = "video";
		private const string AD_BANNER = "display";
		private const string AD_WALL = "wall";
		
		
		private const string PREF_HEAD = "AllaTix_";
		private const string PREF_DEVELOPERID	= PREF_HEAD+ "developerId";
		private const string PREF_UNIQUEID		= PREF_HEAD+ "uniqueId";
		private const string PREF_APPID			= PREF_HEAD+ "idApp";
		private const string PREF_COUNTRY		= PREF_HEAD+ "Country";
		public const int VERSION = 14;

		/// <summary>
		/// Maps each ad type name to itself and is rebuilt on every construction.
		/// </summary>
		public static Dictionary<string, string> adTypes;
		
		private static string developerId;
		private static string uniqueId;
		private static string appId;
		private static string country;



		/// <summary>
		/// The settings are static, so the last constructed instance decides the values every
		/// caller sees.
		/// </summary>
		public UnityObdanoAd (string developerId, string uniqueId, string appId, string country) {
			DeveloperId	= developerId;
			UniqueId	= uniqueId;
			AppId	 	= appId;
			Country		= country;
			initAdTypes();

			SaveAllaTixInfo(developerId, uniqueId, appId, country);
			UnityRequestConfig.StartService(developerId, uniqueId, appId, country);
		}

		public static string DeveloperId{
			get {
				// PlayerPrefs.GetString yields an empty string for a missing key, so the field
				// stays empty and the lookup repeats on the next read.
				if(string.IsNullOrEmpty(developerId)) {
					developerId = PlayerPrefs.GetString(PREF_DEVELOPERID);
				}
				return developerId;
			}
			protected set {
				developerId = value;
			}
		}
		public static string UniqueId{
			get {
				if(string.IsNullOrEmpty(uniqueId)) {
					uniqueId = PlayerPrefs.GetString(PREF_UNIQUEID);
				}
				return uniqueId;
			}
			protected set {
				uniqueId = value;
			}
		}
		
		public static string AppId{
			get {
				if(string.IsNullOrEmpty(appId)) {
					appId = PlayerPrefs.GetString(PREF_APPID);
				}
				return appId;
			}
			protected set {
				appId = value;
			}
		}
		
		public static string Country{
			get {
				if(string.IsNullOrEmpty(country)) {
					country = PlayerPrefs.GetString(PREF_COUNTRY);
				}
				return country;
			}
			protected set {
				country = value;
			}
		}

		public void GetBannerAd(GameObject view) {
			this.GetBannerAd(view, string.Empty) ;
		}

		public void GetBannerAd(GameObject view, string country){
			// The banner is used through its UnityAdView base type; if no UnityAdBanner exists
			// under view, this is null and the Init call throws.
			UnityAdView adView = view.GetComponentInChildren<UnityAdBanner>();
			adView.Init("18878787","TestBanner", "desct", "0.1", "http://img.adhost.example/panel/4/2188/3722.jpg", "http://click.adhost.example/clk?NFSF6Y3BNVYD2MJYGAYCMYLEL5ZWS6TFL53WSZDUNA6TGMBQEZQWIX3TNF5GKX3IMVUWO2DUHU2TAJTBMRPXI6LQMU6WI2LTOBWGC6JGNFSGGPJTGQTGSZB5GE4TGOBWG43DIMZZEZ3D2OJQGI2TMJTWMM6TAJTOMF3D23LPMJUWYZJPIFXGI4TPNFSCM33QHVCFGTA&id=90256&subid=1938676439");
			adView.Show();
		}
		
		static void SaveAllaTixInfo(string developerId, string uniqueId, string appId, string country){

			PlayerPrefs.SetString(PREF_DEVELOPERID, developerId);
			PlayerPrefs.SetString(PREF_UNIQUEID, uniqueId);
			PlayerPrefs.SetString(PREF_APPID, appId);
			PlayerPrefs.SetString(PREF_COUNTRY, country);
			
			// Save writes the four keys to disk now rather than when the application quits.
			PlayerPrefs.Save();
		}


		static void initAdTypes () {
			// A new dictionary each time stops Add from throwing on duplicate keys when the
			// constructor runs again.
			adTypes = new Dictionary<string, string> ();
			adTypes.Add(AD_LANDING, 	AD_LANDING);
			adTypes.Add(AD_WEB, 		AD_WEB);
			adTypes.Add(AD_DIALOG, 		AD_DIALOG);
			adTypes.Add(AD_IMAGE, 		AD_IMAGE);
			adTypes.Add(AD_OVERLAY, 	AD_OVERLAY);
			adTypes.Add(AD_VIDEO, 		AD_VIDEO);
			adTypes.Add(AD_BANNER, 		AD_BANNER);
			adTypes.Add(AD_WALL, 		AD_WALL);
		}
	}
}
