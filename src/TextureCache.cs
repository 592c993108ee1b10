using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Downloaded textures by URL, kept for the run until FreeCache. Its GameObject runs the downloads
/// of Texture2DCached; it is created on first use and kept between scenes.
/// </summary>
public class TextureCache : MonoBehaviour
{
	private const string GAMEOBJECT_INSTANCE = "_TextureCache_";

	private static TextureCache _instance;
	public static TextureCache instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject gameObject = new GameObject(GAMEOBJECT_INSTANCE);
				_instance = gameObject.AddComponent<TextureCache>();
				DontDestroyOnLoad(gameObject);
			}
			return _instance;
		}
	}

	private Dictionary<string, Texture> urlToTexture = new Dictionary<string, Texture>();

	public void FreeCache()
	{
		urlToTexture.Clear();
	}

	public Texture Get(string url)
	{
		Texture texture;
		if (url != null && urlToTexture.TryGetValue(url, out texture))
		{
			return texture;
		}
		return null;
	}

	public void Put(string url, Texture texture)
	{
		if (url != null && texture != null)
		{
			urlToTexture[url] = texture;
		}
	}

	/// <summary>
	/// Downloads the texture; onDone gets null when the request fails.
	/// </summary>
	public void Download(string url, Action<Texture> onDone)
	{
		StartCoroutine(new Web().YieldWWW(new WWW(url), (bool ok, WWW www) =>
		{
			onDone(ok ? www.texture : null);
		}));
	}
}
