// Stand-in for the Unity engine (UnityEngine): WWW makes a real HTTP request (GET, or POST with WWWForm/bytes) on a background task; WWWForm builds url-encoded or multipart bodies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace UnityEngine
{
	public sealed class WWW : IDisposable
	{
		static readonly HttpClient client = new HttpClient();

		readonly string m_Url;
		volatile bool m_IsDone;
		byte[] m_Bytes = new byte[0];
		string m_Error;
		Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>();
		Texture2D m_Texture;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers)
		{
		}

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			Task.Run(delegate() { Send(postData, headers); });
		}

		void Send(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, m_Url);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
				}
				if (headers != null)
				{
					foreach (KeyValuePair<string, string> h in headers)
					{
						if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
						{
							request.Content.Headers.Remove(h.Key);
							request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
						else
						{
							request.Headers.TryAddWithoutValidation(h.Key, h.Value);
						}
					}
				}
				using (HttpResponseMessage response = client.Send(request))
				{
					using (MemoryStream body = new MemoryStream())
					{
						response.Content.ReadAsStream().CopyTo(body);
						m_Bytes = body.ToArray();
					}
					Dictionary<string, string> received = new Dictionary<string, string>();
					received["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
						received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
						received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
					m_ResponseHeaders = received;
					if (!response.IsSuccessStatusCode)
						m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				Exception inner = e;
				while (inner.InnerException != null)
					inner = inner.InnerException;
				m_Error = inner.Message;
			}
			m_IsDone = true;
		}

		public bool isDone
		{
			get { return m_IsDone; }
		}

		public string error
		{
			get { return m_IsDone ? m_Error : null; }
		}

		public byte[] bytes
		{
			get { return m_IsDone ? m_Bytes : new byte[0]; }
		}

		public string text
		{
			get
			{
				byte[] b = bytes;
				int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(b, skip, b.Length - skip);
			}
		}

		// A blank texture: of the image's size when the body is a PNG, else Unity's 8x8 "no image".
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null)
				{
					byte[] b = bytes;
					int w = 8;
					int h = 8;
					if (b.Length >= 24 && b[0] == 0x89 && b[1] == 0x50 && b[2] == 0x4E && b[3] == 0x47)
					{
						w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
						h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
					}
					m_Texture = new Texture2D(w, h);
				}
				return m_Texture;
			}
		}

		// Bundles are not read here: a downloaded bundle holds no loadable assets.
		public AssetBundle assetBundle
		{
			get { return m_IsDone && m_Error == null ? new AssetBundle() : null; }
		}

		public void Dispose()
		{
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public static string EscapeURL(string s)
		{
			return HttpUtility.UrlEncode(s, Encoding.UTF8);
		}

		public static string UnEscapeURL(string s)
		{
			return HttpUtility.UrlDecode(s, Encoding.UTF8);
		}
	}

	public sealed class WWWForm
	{
		List<string> fieldNames = new List<string>();
		List<byte[]> fieldData = new List<byte[]>();
		List<string> fileNames = new List<string>();
		List<string> types = new List<string>();
		bool containsFiles;
		string boundary = "--" + Guid.NewGuid().ToString("N").Substring(0, 20);

		public void AddField(string fieldName, string value)
		{
			fieldNames.Add(fieldName);
			fieldData.Add(Encoding.UTF8.GetBytes(value ?? string.Empty));
			fileNames.Add(null);
			types.Add("text/plain; charset=\"utf-8\"");
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			containsFiles = true;
			fieldNames.Add(fieldName);
			fieldData.Add(contents);
			fileNames.Add(fileName ?? fieldName + ".dat");
			types.Add(mimeType ?? "application/octet-stream");
		}

		public Dictionary<string, string> headers
		{
			get
			{
				Dictionary<string, string> h = new Dictionary<string, string>();
				if (containsFiles)
					h["Content-Type"] = "multipart/form-data; boundary=\"" + boundary + "\"";
				else
					h["Content-Type"] = "application/x-www-form-urlencoded";
				return h;
			}
		}

		public byte[] data
		{
			get
			{
				MemoryStream stream = new MemoryStream();
				if (containsFiles)
				{
					for (int i = 0; i < fieldNames.Count; i++)
					{
						StringBuilder part = new StringBuilder();
						part.Append("--").Append(boundary).Append("\r\n");
						part.Append("Content-Type: ").Append(types[i]).Append("\r\n");
						part.Append("Content-disposition: form-data; name=\"").Append(fieldNames[i]).Append("\"");
						if (fileNames[i] != null)
							part.Append("; filename=\"").Append(fileNames[i]).Append("\"");
						part.Append("\r\n\r\n");
						byte[] head = Encoding.UTF8.GetBytes(part.ToString());
						stream.Write(head, 0, head.Length);
						stream.Write(fieldData[i], 0, fieldData[i].Length);
						stream.Write(new byte[] { 13, 10 }, 0, 2);
					}
					byte[] end = Encoding.UTF8.GetBytes("--" + boundary + "--\r\n");
					stream.Write(end, 0, end.Length);
				}
				else
				{
					for (int i = 0; i < fieldNames.Count; i++)
					{
						string pair = (i > 0 ? "&" : string.Empty) + WWW.EscapeURL(fieldNames[i]) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(fieldData[i]));
						byte[] b = Encoding.UTF8.GetBytes(pair);
						stream.Write(b, 0, b.Length);
					}
				}
				return stream.ToArray();
			}
		}
	}
}
