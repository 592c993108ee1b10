/// <summary>
/// An image to upload: its bytes, its file name and its MIME type (from the name's extension).
/// </summary>
public class ImageFile
{
	public byte[] Bytes { get; private set; }
	public string FileName { get; private set; }
	public string MimeType { get; private set; }

	private ImageFile(byte[] bytes, string fileName, string mimeType)
	{
		this.Bytes = bytes;
		this.FileName = fileName;
		this.MimeType = mimeType;
	}

	public static ImageFile InstanceNew(byte[] bytes, string fileName)
	{
		string lower = fileName == null ? string.Empty : fileName.ToLowerInvariant();
		string mimeType = lower.EndsWith(".jpg") || lower.EndsWith(".jpeg") ? "image/jpeg" : "image/png";
		return new ImageFile(bytes, fileName, mimeType);
	}
}
