/*
 * Turns a string of URL-escaped name/value pairs into a dictionary and back, using a property
 * delimiter between pairs and an assignator inside each pair, "&" and "=" by default.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyteTec.Text {
	public class PropertiesDecoder {
		public const string PROPERTY_DELIMITER = "&";
		public const string ASSIGNATOR = "=";
		
		private string propertyDelimiter;
		private string assignator;

		public PropertiesDecoder(
			string propertyDelimiter = PropertiesDecoder.PROPERTY_DELIMITER, 
			string assignator = PropertiesDecoder.ASSIGNATOR) {
			
			this.propertyDelimiter = propertyDelimiter;
			this.assignator = assignator;
		}

		public Dictionary<string, string> decode(string stringIn) {
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			
			ReusableStringTokenizer fragmentTokenizer = new ReusableStringTokenizer(stringIn, propertyDelimiter);
			while(fragmentTokenizer.hasMoreElements()) {
				
				string fragment = fragmentTokenizer.nextElement();
				// Split treats every character of the assignator as a separator. Fragments without
				// one are skipped, and parts after the second are ignored.
				string[] assignmentArray = fragment.Split((assignator ?? ASSIGNATOR).ToCharArray ());
				if(1 < assignmentArray.Length) {
					try {
						string propertyName = WWW.UnEscapeURL(assignmentArray[0]);
						string propertyValue = WWW.UnEscapeURL(assignmentArray[1]);
						// A repeated name makes Add throw; the exception is logged and the first
						// value is kept.
						dictionary.Add(propertyName, propertyValue);
					} catch(System.Exception e) {
						Debug.LogWarning(e.ToString());
					}
				}
				
			}
			
			return dictionary;
		}
		
		public string encode(Dictionary<string, string> properties) {
			
			// Escaping keeps delimiter or assignator characters inside a name or value from
			// splitting it when decoded.
			ReusableStringTokenizer propertiesStringTokenizer = new ReusableStringTokenizer(null, propertyDelimiter); 
			ReusableStringTokenizer assignationStringTokenizer = new ReusableStringTokenizer(null, assignator); 
			
			foreach(KeyValuePair<string, string> property in properties) {
				
				// One tokenizer is reused for every pair, so it is cleared before each name and
				// value go in.
				assignationStringTokenizer.clear();
				
				string propertyName = property.Key;
				string propertyValue = property.Value;
				string escapedPropertyName = WWW.EscapeURL(propertyName);
				string escapedPropertyValue = WWW.EscapeURL(propertyValue);
				
				assignationStringTokenizer.insertAtTheEnd(escapedPropertyName);
				assignationStringTokenizer.insertAtTheEnd(escapedPropertyValue);
				
				propertiesStringTokenizer.insertAtTheEnd(assignationStringTokenizer.toString());
				
			}
			
			return propertiesStringTokenizer.toString();
		}
	}
}
