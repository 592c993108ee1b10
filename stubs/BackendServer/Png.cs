// Stand-in for the game's backend server: PNG images it draws for the catalogue's image files.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace BackendStandIn
{
	internal static class Png
	{
		/// <summary>A size x size RGBA image of one colour (from the low bytes of colour), fully opaque.</summary>
		public static byte[] Square(int size, int colour)
		{
			byte[] raw = new byte[size * (1 + size * 4)];
			for (int y = 0; y < size; y++)
			{
				int row = y * (1 + size * 4);
				for (int x = 0; x < size; x++)
				{
					raw[row + 1 + x * 4] = (byte)(colour >> 16);
					raw[row + 2 + x * 4] = (byte)(colour >> 8);
					raw[row + 3 + x * 4] = (byte)colour;
					raw[row + 4 + x * 4] = 255;
				}
			}
			byte[] header = new byte[13];
			WriteInt(header, 0, size);
			WriteInt(header, 4, size);
			header[8] = 8;
			header[9] = 6;
			using (var output = new MemoryStream())
			{
				output.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
				Chunk(output, "IHDR", header);
				using (var packed = new MemoryStream())
				{
					using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
						zlib.Write(raw, 0, raw.Length);
					Chunk(output, "IDAT", packed.ToArray());
				}
				Chunk(output, "IEND", new byte[0]);
				return output.ToArray();
			}
		}

		static void Chunk(Stream output, string type, byte[] data)
		{
			byte[] head = new byte[8];
			WriteInt(head, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
			output.Write(head, 0, 8);
			output.Write(data, 0, data.Length);
			byte[] crc = new byte[4];
			WriteInt(crc, 0, (int)Crc(head, data));
			output.Write(crc, 0, 4);
		}

		static uint Crc(byte[] head, byte[] data)
		{
			uint c = 0xFFFFFFFF;
			for (int i = 4; i < head.Length + data.Length; i++)
			{
				c ^= i < head.Length ? head[i] : data[i - head.Length];
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
			}
			return c ^ 0xFFFFFFFF;
		}

		static void WriteInt(byte[] buffer, int offset, int value)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}
	}
}
