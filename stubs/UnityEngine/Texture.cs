// Stand-in for the Unity engine (UnityEngine): Texture and Texture2D as blank pixel buffers with a size; EncodeToPNG writes a real PNG; nothing is drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;

		public int width
		{
			get { return m_Width; }
		}

		public int height
		{
			get { return m_Height; }
		}
	}

	public class Texture2D : Texture
	{
		Color[] m_Pixels;

		public Texture2D(int width, int height)
		{
			m_Width = width;
			m_Height = height;
			m_Pixels = new Color[width * height];
		}

		/// <summary>
		/// Coordinates outside the texture give Color.clear here; Unity clamps or repeats them
		/// according to the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return Color.clear;
			return m_Pixels[y * m_Width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
				return;
			m_Pixels[y * m_Width + x] = color;
		}

		/// <summary>
		/// Does nothing: in Unity this uploads the changed pixels to the GPU, while here SetPixel
		/// writes straight into the buffer that GetPixel and EncodeToPNG read.
		/// </summary>
		public void Apply()
		{
		}

		// Rows are stored bottom-up, as in Unity; PNG rows go top-down.
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			for (int y = m_Height - 1; y >= 0; y--)
			{
				raw.WriteByte(0);
				for (int x = 0; x < m_Width; x++)
				{
					Color c = m_Pixels[y * m_Width + x];
					raw.WriteByte(ToByte(c.r));
					raw.WriteByte(ToByte(c.g));
					raw.WriteByte(ToByte(c.b));
					raw.WriteByte(ToByte(c.a));
				}
			}
			MemoryStream compressed = new MemoryStream();
			using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
			{
				raw.Position = 0;
				raw.CopyTo(z);
			}

			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] header = new byte[13];
			WriteInt(header, 0, m_Width);
			WriteInt(header, 4, m_Height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", compressed.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte ToByte(float f)
		{
			return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
		}

		static void WriteInt(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		static void WriteChunk(Stream stream, string type, byte[] data)
		{
			byte[] length = new byte[4];
			WriteInt(length, 0, data.Length);
			stream.Write(length, 0, 4);
			byte[] body = new byte[4 + data.Length];
			for (int i = 0; i < 4; i++)
				body[i] = (byte)type[i];
			Array.Copy(data, 0, body, 4, data.Length);
			stream.Write(body, 0, body.Length);
			byte[] crc = new byte[4];
			WriteInt(crc, 0, (int)Crc32(body));
			stream.Write(crc, 0, 4);
		}

		static uint[] crcTable;

		static uint Crc32(byte[] data)
		{
			if (crcTable == null)
			{
				uint[] table = new uint[256];
				for (uint n = 0; n < 256; n++)
				{
					uint c = n;
					for (int k = 0; k < 8; k++)
						c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
					table[n] = c;
				}
				crcTable = table;
			}
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in data)
				crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
			return crc ^ 0xFFFFFFFFu;
		}
	}
}
