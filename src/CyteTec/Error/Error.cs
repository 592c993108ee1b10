using System.Collections.Generic;

namespace CyteTec.Error {
	/// <summary>
	/// An error with a code, a name and a message, which can be read from a JSON object
	/// {"code":N,"name":"...","message":"..."}.
	/// </summary>
	public class Error {
		public int Code { get; private set; }
		public string Name { get; private set; }
		public string Message { get; private set; }
		private bool lastDecodeOk;

		public Error(int code, string name, string message, string stackTrace) {
			this.Code = code;
			this.Name = name;
			this.Message = message;
		}

		/// <summary>
		/// Reads the error from a JSON object; the fields it lacks keep their values. LastDecodeOk
		/// tells whether the text was a JSON object.
		/// </summary>
		public Error jsonDerialize(string json) {
			Dictionary<string, object> values = string.IsNullOrEmpty(json) ? null : MiniJSON.JsonDecode(json) as Dictionary<string, object>;
			lastDecodeOk = null != values;
			if(lastDecodeOk) {
				object code;
				int parsedCode;
				if(values.TryGetValue("code", out code) && null != code && int.TryParse(code.ToString(), out parsedCode)) {
					Code = parsedCode;
				}
				object name;
				if(values.TryGetValue("name", out name) && null != name) {
					Name = name.ToString();
				}
				object message;
				if(values.TryGetValue("message", out message) && null != message) {
					Message = message.ToString();
				}
			}
			return this;
		}

		public bool LastDecodeOk() {
			return lastDecodeOk;
		}
	}
}
