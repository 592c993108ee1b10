using UnityEngine;

/// <summary>
/// A texture placed at (x, y) in pixels, tinted with colour, for UtilTexture.Combine.
/// </summary>
public class Texture2DOffset
{
	public Texture2D texture;
	public int x;
	public int y;
	public Color colour;

	public Texture2DOffset(Texture2D texture, int x, int y, Color colour)
	{
		this.texture = texture;
		this.x = x;
		this.y = y;
		this.colour = colour;
	}
}
