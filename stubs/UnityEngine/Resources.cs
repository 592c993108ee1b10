// Stand-in for the Unity engine (UnityEngine): Resources.Load gives a TextAsset for a file under <app folder>/Resources; prefabs and other assets are not held (null) unless a test registers one.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_Bytes;

		internal TextAsset(string name, byte[] bytes)
		{
			m_Name = name;
			m_Bytes = bytes;
		}

		public string text
		{
			get
			{
				int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
			}
		}
	}

	public static class Resources
	{
		// Test-only: the prefabs a scene's assets would hold, registered by tests (the project holds no prefabs).
		static System.Collections.Generic.Dictionary<string, Object> prefabs = new System.Collections.Generic.Dictionary<string, Object>();

		// Test-only: Load(path) gives this object from now on.
		public static void RegisterPrefab(string path, Object prefab)
		{
			prefabs[path] = prefab;
		}

		static string Folder()
		{
			return Path.Combine(AppContext.BaseDirectory, "Resources");
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Object registered;
			if (path != null && prefabs.TryGetValue(path, out registered) && registered != null && systemTypeInstance.IsAssignableFrom(registered.GetType()))
				return registered;
			if (string.IsNullOrEmpty(path) || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
				return null;
			string relative = path.Replace('\\', '/').Trim('/');
			string dirPart = Path.GetDirectoryName(relative.Replace('/', Path.DirectorySeparatorChar));
			string namePart = Path.GetFileName(relative);
			string dir = string.IsNullOrEmpty(dirPart) ? Folder() : Path.Combine(Folder(), dirPart);
			if (!Directory.Exists(dir))
				return null;
			foreach (string file in Directory.GetFiles(dir))
			{
				if (string.Equals(Path.GetFileNameWithoutExtension(file), namePart, StringComparison.OrdinalIgnoreCase))
					return new TextAsset(Path.GetFileNameWithoutExtension(file), File.ReadAllBytes(file));
			}
			return null;
		}
	}
}
