// Stand-in for the Unity engine (UnityEngine): WWW makes a real HTTP request (GET, or POST with a WWWForm) on a background task; WWWForm builds multipart bodies.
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
		Texture2D m_Texture;

		public WWW(string url)
		{
			m_Url = url;
			Task.Run(delegate() { Send(null, null); });
		}

		public WWW(string url, WWWForm form)
		{
			m_Url = url;
			byte[] postData = form.data;
			string contentType = form.contentType;
			Task.Run(delegate() { Send(postData, contentType); });
		}

		void Send(byte[] postData, string contentType)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, m_Url);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
					request.Content.Headers.TryAddWithoutValidation("Content-Type", contentType);
				}
				using (HttpResponseMessage response = client.Send(request))
				{
					using (MemoryStream body = new MemoryStream())
					{
						response.Content.ReadAsStream().CopyTo(body);
						m_Bytes = body.ToArray();
					}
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

		/// <summary>
		/// Does nothing here, so a request still running goes on to its end; Unity's Dispose aborts
		/// a download in progress.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// The version is ignored and nothing is cached: each call starts a new download, unlike
		/// Unity, which keeps asset bundles in its cache by version.
		/// </summary>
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

	// The fields go as multipart/form-data.
	public sealed class WWWForm
	{
		class Field
		{
			public string name;
			public byte[] content;
			public string fileName;
			public string mimeType;
		}

		List<Field> fields = new List<Field>();
		string boundary = "form-" + Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value)
		{
			Field f = new Field();
			f.name = fieldName;
			f.content = Encoding.UTF8.GetBytes(value ?? string.Empty);
			fields.Add(f);
		}

		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			Field f = new Field();
			f.name = fieldName;
			f.content = contents;
			f.fileName = fileName ?? fieldName;
			f.mimeType = mimeType ?? "application/octet-stream";
			fields.Add(f);
		}

		/// <summary>
		/// Always multipart, even when only AddField text fields were added; Unity's form then
		/// sends application/x-www-form-urlencoded instead.
		/// </summary>
		internal string contentType
		{
			get { return "multipart/form-data; boundary=" + boundary; }
		}

		internal byte[] data
		{
			get
			{
				MemoryStream body = new MemoryStream();
				foreach (Field f in fields)
				{
					string head = "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.name + "\"";
					if (f.fileName != null)
						head += "; filename=\"" + f.fileName + "\"\r\nContent-Type: " + f.mimeType;
					Put(body, head + "\r\n\r\n");
					body.Write(f.content, 0, f.content.Length);
					Put(body, "\r\n");
				}
				Put(body, "--" + boundary + "--\r\n");
				return body.ToArray();
			}
		}

		static void Put(MemoryStream stream, string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
