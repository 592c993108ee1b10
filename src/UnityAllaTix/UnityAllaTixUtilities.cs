/*
 * Static helpers: GetUrl starts an asynchronous web request for the caller's callback,
 * StreamToByteArray and StreamToString drain a stream into bytes or text, CreateId builds a
 * time-based session string, and ScaleTo fits an object's x scale to a collider width.
 */
using UnityEngine;
using System.IO;
using System.Net;
using System;

namespace UnityAllaTix
{
	public class UnityAllaTixUtilities
	{

		public static void GetUrl (string url, AsyncCallback callback) {

			WebRequest webRequest = WebRequest.Create(url);

			webRequest.Timeout = 30000; // 30 seconds
			webRequest.Credentials = CredentialCache.DefaultCredentials;

			// The request itself is passed as the async state, so the callback can read it from
			// AsyncState and call EndGetResponse on it.
			webRequest.BeginGetResponse(callback, webRequest);

		}

		public static string CreateId () {
			System.Random rnd	= new System.Random();
			
			// Local-clock milliseconds since 1970 followed by a random suffix from 100 to 998, so
			// 1234567 and 523 give "1234567523".
			string sessionId = Math.Floor((DateTime.Now - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString() + (rnd.Next(0, 899)+100);
			return sessionId;
		}

		public static string GetUA () {
			return string.Empty;
		}

		public static string urlEncode (string unEncode) {
			return unEncode;
		}


		public static byte[] StreamToByteArray(Stream input) { 
			byte[] buffer = new byte[16 * 1024]; 
			using (MemoryStream ms = new MemoryStream()) {
				int read; 
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0) { 
					ms.Write(buffer, 0, read); 
				} 
				return ms.ToArray(); 
			}
		}

		public static Vector3 ScaleTo(GameObject myobject, float targetSize) {
			float currentSize = myobject.GetComponent<BoxCollider> ().bounds.size.x;
			Vector3 aux = myobject.transform.localScale;
			// Only x changes: a scale of 2 with a 4-unit-wide collider and a target of 1 gives
			// 2*1/4 = 0.5.
			aux.x = (targetSize * aux.x) / currentSize;
			myobject.transform.localScale = aux;
			return aux;
		}

		public static string StreamToString(Stream dataStream){
			StreamReader reader = new StreamReader (dataStream);
			string responseFromServer = reader.ReadToEnd ();
			return responseFromServer;
		}
	}
}
