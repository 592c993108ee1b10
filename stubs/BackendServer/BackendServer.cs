// Stand-in for the game's backend server: a small HTTP server on 127.0.0.1 that answers the client's actions from state kept in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace BackendStandIn
{
	/// <summary>
	/// Listens on http://127.0.0.1:port/ (any path). A request is a GET, or a POST with a form, holding
	/// "action" and its parameters; the reply is {"result":true,"response":{...}} or
	/// {"result":false,"message":{"code","type","message"}}. A multipart POST stores an uploaded file and
	/// answers {"result":true,"message":{"url"}}; GET /files/name gives it back.
	/// </summary>
	public class BackendServer
	{
		HttpListener listener;
		ServerState state;

		public int Port { get; private set; }

		public static BackendServer Start(int port, string gameObjectsPath)
		{
			var server = new BackendServer();
			server.Port = port;
			server.state = new ServerState(FindFile(gameObjectsPath, "Resources/GameObjects.json", "src/Resources/GameObjects.json"),
				FindFile(null, "users.json", "stubs/BackendServer/users.json"));
			server.listener = new HttpListener();
			server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.listener.Start();
			var thread = new Thread(server.Serve);
			thread.IsBackground = true;
			thread.Start();
			return server;
		}

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			string gameObjects = args.Length > 1 ? args[1] : null;
			Start(port, gameObjects);
			Console.WriteLine("Backend stand-in listening on http://127.0.0.1:" + port + "/");
			Thread.Sleep(Timeout.Infinite);
		}

		/// <summary>
		/// The given path when there is one, else the first relative path found under the program's folder,
		/// the current folder or one of their parents.
		/// </summary>
		static string FindFile(string given, params string[] relatives)
		{
			if (!string.IsNullOrEmpty(given))
				return given;
			foreach (string root in new string[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				DirectoryInfo dir = new DirectoryInfo(root);
				while (dir != null)
				{
					foreach (string relative in relatives)
					{
						string path = Path.Combine(dir.FullName, relative);
						if (File.Exists(path))
							return path;
					}
					dir = dir.Parent;
				}
			}
			throw new FileNotFoundException("not found: " + string.Join(", ", relatives));
		}

		void Serve()
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}
				ThreadPool.QueueUserWorkItem(delegate (object o) { Answer(context); });
			}
		}

		void Answer(HttpListenerContext context)
		{
			try
			{
				HttpListenerRequest request = context.Request;
				string baseUrl = "http://" + request.Url.Authority;
				string contentType = request.ContentType ?? "";
				byte[] body = null;
				if (request.HasEntityBody)
				{
					using (var memory = new MemoryStream())
					{
						request.InputStream.CopyTo(memory);
						body = memory.ToArray();
					}
				}

				if (request.HttpMethod == "GET" && request.Url.AbsolutePath.StartsWith("/files/"))
				{
					byte[] file;
					lock (state)
						file = state.GetFile(Uri.UnescapeDataString(request.Url.AbsolutePath.Substring(7)));
					if (file == null)
						context.Response.StatusCode = 404;
					else
						Write(context, file, "application/octet-stream");
					context.Response.Close();
					return;
				}

				var parameters = new Dictionary<string, string>();
				AddQuery(parameters, request.Url.Query);
				if (body != null && contentType.StartsWith("application/x-www-form-urlencoded"))
					AddQuery(parameters, Encoding.UTF8.GetString(body));

				object reply;
				if (body != null && contentType.StartsWith("multipart/form-data"))
				{
					string name;
					byte[] data = ReadMultipartFile(body, contentType, parameters, out name);
					lock (state)
						reply = state.Upload(name, data, baseUrl);
				}
				else
				{
					string action;
					parameters.TryGetValue("action", out action);
					lock (state)
						reply = state.Handle(action, parameters, baseUrl);
				}
				Write(context, Encoding.UTF8.GetBytes(Json.Encode(reply)), "application/json; charset=utf-8");
				context.Response.Close();
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("backend stand-in: " + e);
				try
				{
					context.Response.StatusCode = 500;
					context.Response.Close();
				}
				catch (Exception)
				{
				}
			}
		}

		static void Write(HttpListenerContext context, byte[] data, string type)
		{
			context.Response.ContentType = type;
			context.Response.ContentLength64 = data.Length;
			context.Response.OutputStream.Write(data, 0, data.Length);
		}

		static void AddQuery(Dictionary<string, string> parameters, string query)
		{
			if (string.IsNullOrEmpty(query))
				return;
			if (query.StartsWith("?"))
				query = query.Substring(1);
			foreach (string pair in query.Split('&'))
			{
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf('=');
				string key = eq < 0 ? pair : pair.Substring(0, eq);
				string value = eq < 0 ? "" : pair.Substring(eq + 1);
				parameters[Unescape(key)] = Unescape(value);
			}
		}

		static string Unescape(string s)
		{
			return Uri.UnescapeDataString(s.Replace('+', ' '));
		}

		/// <summary>
		/// Reads the parts of a multipart body: text parts go to the parameters, the part with a filename
		/// is the file.
		/// </summary>
		static byte[] ReadMultipartFile(byte[] body, string contentType, Dictionary<string, string> parameters, out string fileName)
		{
			fileName = null;
			byte[] file = null;
			int b = contentType.IndexOf("boundary=");
			string boundary = "--" + contentType.Substring(b + 9).Trim('"');
			byte[] marker = Encoding.ASCII.GetBytes(boundary);
			int pos = IndexOf(body, marker, 0);
			while (pos >= 0)
			{
				int start = pos + marker.Length;
				if (start + 2 <= body.Length && body[start] == '-' && body[start + 1] == '-')
					break;
				start += 2;
				int next = IndexOf(body, marker, start);
				if (next < 0)
					break;
				int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
				string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
				int dataStart = headerEnd + 4;
				int dataLength = next - 2 - dataStart;
				string name = HeaderValue(headers, "name");
				string partFile = HeaderValue(headers, "filename");
				if (partFile != null)
				{
					fileName = partFile;
					file = new byte[dataLength];
					Array.Copy(body, dataStart, file, 0, dataLength);
				}
				else if (name != null)
				{
					parameters[name] = Encoding.UTF8.GetString(body, dataStart, dataLength);
				}
				pos = next;
			}
			return file;
		}

		static string HeaderValue(string headers, string key)
		{
			string search = " " + key + "=\"";
			int i = headers.IndexOf(search);
			if (i < 0)
				search = ";" + key + "=\"";
			i = headers.IndexOf(search);
			if (i < 0)
				return null;
			i += search.Length;
			return headers.Substring(i, headers.IndexOf('"', i) - i);
		}

		static int IndexOf(byte[] data, byte[] pattern, int from)
		{
			for (int i = from; i <= data.Length - pattern.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
					j++;
				if (j == pattern.Length)
					return i;
			}
			return -1;
		}
	}
}
