using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// HTTP helpers over WWW.
/// </summary>
public class Web
{
	public const string UPLOAD_ACTION = "UploadFile";
	public const string UPLOAD_FIELD_FILE = "file";

	/// <summary>
	/// Waits for the request, then calls onDone with ok (no error) and the request.
	/// </summary>
	public IEnumerator YieldWWW(WWW www, Action<bool, WWW> onDone)
	{
		while (!www.isDone)
		{
			yield return null;
		}
		if (onDone != null)
		{
			onDone(string.IsNullOrEmpty(www.error), www);
		}
	}

	/// <summary>
	/// Posts the file to the backend (ConfigAsset BackendURL, BackendPort, BackendDomain) with
	/// action UploadFile, as the form field "file". The answer is
	/// {"result":true,"message":{"url":"..."}}.
	/// </summary>
	public WWW UploadFile(ImageFile file)
	{
		WWWForm form = new WWWForm();
		form.AddField("action", UPLOAD_ACTION);
		form.AddBinaryData(UPLOAD_FIELD_FILE, file.Bytes, file.FileName, file.MimeType);
		return new WWW(UploadURL(), form);
	}

	private static string UploadURL()
	{
		string host = ConfigAsset.Instance.GetValue<string>("BackendURL");
		int port = ConfigAsset.Instance.GetValue<int>("BackendPort");
		string domain = ConfigAsset.Instance.GetValue<string>("BackendDomain");
		string url = "http://" + host;
		if (0 < port)
		{
			url = url + ":" + port;
		}
		if (!string.IsNullOrEmpty(domain))
		{
			url = url + "/" + domain.Trim('/');
		}
		return url;
	}
}
