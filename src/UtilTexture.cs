using UnityEngine;

/// <summary>
/// Texture helpers.
/// </summary>
public static class UtilTexture
{
	/// <summary>
	/// Draws the layers in order, each tinted by its colour and placed at its offset (negative
	/// offsets are cut), over a transparent texture as large as the layers reach.
	/// </summary>
	public static Texture2D Combine(Texture2DOffset[] layers)
	{
		int width = 1;
		int height = 1;
		foreach (Texture2DOffset layer in layers)
		{
			width = Mathf.Max(width, layer.x + layer.texture.width);
			height = Mathf.Max(height, layer.y + layer.texture.height);
		}

		Texture2D combined = new Texture2D(width, height);
		Color clear = new Color(0f, 0f, 0f, 0f);
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				combined.SetPixel(x, y, clear);
			}
		}

		foreach (Texture2DOffset layer in layers)
		{
			Texture2D texture = layer.texture;
			for (int y = 0; y < texture.height; y++)
			{
				int targetY = layer.y + y;
				if (targetY < 0 || height <= targetY)
				{
					continue;
				}
				for (int x = 0; x < texture.width; x++)
				{
					int targetX = layer.x + x;
					if (targetX < 0 || width <= targetX)
					{
						continue;
					}
					Color source = texture.GetPixel(x, y);
					Color tint = layer.colour;
					float alpha = source.a * tint.a;
					Color below = combined.GetPixel(targetX, targetY);
					float outAlpha = alpha + below.a * (1f - alpha);
					Color result = clear;
					if (0f < outAlpha)
					{
						result = new Color(
							(source.r * tint.r * alpha + below.r * below.a * (1f - alpha)) / outAlpha,
							(source.g * tint.g * alpha + below.g * below.a * (1f - alpha)) / outAlpha,
							(source.b * tint.b * alpha + below.b * below.a * (1f - alpha)) / outAlpha,
							outAlpha);
					}
					combined.SetPixel(targetX, targetY, result);
				}
			}
		}
		combined.Apply();
		return combined;
	}
}
