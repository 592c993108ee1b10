using System;
using UnityEngine;

/// <summary>
/// Loads a texture from a URL through the TextureCache and shows it on its UITexture: the one it
/// was given, else the one on its own object. The callback gets the texture, or null when the URL
/// is empty or the download fails.
/// </summary>
public class Texture2DCached : MonoBehaviour
{
	private UITexture uiTexture;
	private bool keepInCache = true;
	private bool ownObject;

	/// <param name="uiTexture">Shows the texture once loaded (may be null).</param>
	/// <param name="keepInCache">Keeps the downloaded texture in the TextureCache.</param>
	public static Texture2DCached NewInstance(UITexture uiTexture = null, bool keepInCache = true)
	{
		Texture2DCached cached = new GameObject("Texture2DCached").AddComponent<Texture2DCached>();
		cached.uiTexture = uiTexture;
		cached.keepInCache = keepInCache;
		cached.ownObject = true;
		return cached;
	}

	/// <summary>
	/// Uses the cached texture of the URL if there is one, else downloads it.
	/// </summary>
	public void CacheUrl(string url, Action<Texture> onDone)
	{
		Texture cached = TextureCache.instance.Get(url);
		if (cached != null)
		{
			Done(cached, onDone);
			return;
		}
		SetUrl(url, onDone);
	}

	/// <summary>
	/// Downloads the texture of the URL (a changed image at the same URL is loaded again).
	/// </summary>
	public void SetUrl(string url, Action<Texture> onDone)
	{
		if (string.IsNullOrEmpty(url))
		{
			Done(null, onDone);
			return;
		}
		TextureCache.instance.Download(url, (Texture texture) =>
		{
			if (keepInCache)
			{
				TextureCache.instance.Put(url, texture);
			}
			Done(texture, onDone);
		});
	}

	private void Done(Texture texture, Action<Texture> onDone)
	{
		UITexture target = (uiTexture != null) ? uiTexture : GetComponent<UITexture>();
		if (target != null && texture != null)
		{
			target.mainTexture = texture;
		}
		if (ownObject)
		{
			Destroy(gameObject);
		}
		if (onDone != null)
		{
			onDone(texture);
		}
	}
}
