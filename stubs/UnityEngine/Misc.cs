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
		public bool loop;
		public bool mute;
		public bool ignoreListenerVolume;
		bool playing;
		float playStart;

		// Plays for the clip's length (or forever when looping); nothing is heard.
		public bool isPlaying
		{
			get { return playing && clip != null && (loop || Time.time - playStart < clip.length); }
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

		public void PlayOneShot(AudioClip clip)
		{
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

		public static bool pause;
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
					if (c.enabled && c.CompareTag("MainCamera"))
						return c;
				}
				return null;
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		public Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale)); }
		}
	}

	public class AnimationClip : Object
	{
		public float length;
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;
		bool playing;
		float playStart;

		public bool isPlaying
		{
			get { return playing && clip != null && Time.time - playStart < clip.length; }
		}

		public bool Play()
		{
			playing = true;
			playStart = Time.time;
			return clip != null;
		}

		public void Stop()
		{
			playing = false;
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32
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

		public static bool GetKey(KeyCode key)
		{
			return GetKeyDown(key);
		}
	}

	public enum DeviceType
	{
		Unknown = 0,
		Handheld = 1,
		Console = 2,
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
		int m_Time = -1;

		public Ping(string address)
		{
			m_Ip = address;
			Task.Run(delegate()
			{
				try
				{
					using (System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping())
					{
						System.Net.NetworkInformation.PingReply reply = ping.Send(address, 2000);
						if (reply.Status == System.Net.NetworkInformation.IPStatus.Success)
							m_Time = (int)reply.RoundtripTime;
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

		public int time
		{
			get { return m_Time; }
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type m_Type0;
		internal Type m_Type1;
		internal Type m_Type2;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}

		public RequireComponent(Type requiredComponent, Type requiredComponent2)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
		}

		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
			m_Type2 = requiredComponent3;
		}
	}
}
