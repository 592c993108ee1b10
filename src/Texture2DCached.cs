using System;
using UnityEngine;

/// <summary>
/// Loads a texture from a URL through the TextureCache and, when given one, shows it on its
/// UITexture. The callback gets the texture, or null when the URL is empty or the download fails.
/// </summary>
public class Texture2DCached
{
	private UITexture uiTexture;
	private bool keepInCache;

	private Texture2DCached(UITexture uiTexture, bool keepInCache)
	{
		this.uiTexture = uiTexture;
		this.keepInCache = keepInCache;
	}

	/// <param name="uiTexture">Shows the texture once loaded (may be null).</param>
	/// <param name="keepInCache">Keeps the downloaded texture in the TextureCache.</param>
	public static Texture2DCached NewInstance(UITexture uiTexture = null, bool keepInCache = true)
	{
		return new Texture2DCached(uiTexture, keepInCache);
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
		if (uiTexture != null && texture != null)
		{
			uiTexture.mainTexture = texture;
		}
		if (onDone != null)
		{
			onDone(texture);
		}
	}
}
