// Stand-in for the Unity engine (UnityEngine): audio, camera, colliders, animation, input, device info, caching, asset bundles, Ping and attributes as plain state; no device.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool ignoreListenerVolume;
		bool playing;
		float playStart;

		// Plays for the clip's length; nothing is heard.
		public bool isPlaying
		{
			get { return playing && clip != null && Time.time - playStart < clip.length; }
		}

		public void Play()
		{
			playing = true;
			playStart = Time.time;
		}

		public void Pause()
		{
			playing = false;
		}

		public void Stop()
		{
			playing = false;
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}
	}

	public class AudioListener : Behaviour
	{
		static float m_Volume = 1f;

		public static float volume
		{
			get { return m_Volume; }
			set { m_Volume = value; }
		}
	}

	public class Camera : Behaviour
	{
		public Rect pixelRect = new Rect(0f, 0f, 1024f, 768f);

		public static Camera main
		{
			get
			{
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					Camera c = (Camera)o;
					if (c.enabled && c.gameObject.tag == "MainCamera")
						return c;
				}
				return null;
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;

		public Bounds bounds
		{
			get { return new Bounds(Vector3.Scale(size, transform.lossyScale)); }
		}
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;

		public bool Play()
		{
			return clip != null;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	// No keyboard: a key is down only when a program or a test presses it with PressKey, for the
	// whole of the next frame.
	public static class Input
	{
		static KeyCode pressedKey = KeyCode.None;
		static int pressedFrame = -1;

		public static void PressKey(KeyCode key)
		{
			pressedKey = key;
			pressedFrame = Time.frameCount + 1;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return key == pressedKey && Time.frameCount == pressedFrame;
		}
	}

	public enum DeviceType
	{
		Desktop = 3
	}

	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return Environment.OSVersion.ToString(); }
		}

		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static DeviceType deviceType
		{
			get { return DeviceType.Desktop; }
		}

		// Stable for the machine and user, as Unity's is for the device.
		public static string deviceUniqueIdentifier
		{
			get
			{
				byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(hash).ToLowerInvariant();
			}
		}
	}

	public static class Caching
	{
		public static bool ready
		{
			get { return true; }
		}
	}

	public class AssetBundle : Object
	{
		internal AssetBundle()
		{
		}

		public Object Load(string name)
		{
			return null;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}

	// A real ICMP echo on a background task; isDone once it answers or fails.
	public sealed class Ping
	{
		readonly string m_Ip;
		volatile bool m_IsDone;

		public Ping(string address)
		{
			m_Ip = address;
			Task.Run(delegate()
			{
				try
				{
					using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
					{
						ping.Send(address, 2000);
					}
				}
				catch (Exception)
				{
				}
				m_IsDone = true;
			});
		}

		public string ip
		{
			get { return m_Ip; }
		}

		public bool isDone
		{
			get { return m_IsDone; }
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
