// Stand-in for the Facebook SDK for Unity (FB): Init works, Login, AppRequest and API answer that Facebook is not available here.
using System.Collections.Generic;
using UnityEngine;

public static class FB
{
	private const string NOT_AVAILABLE = "Facebook is not available here";

	// No Facebook app is configured and nobody can sign in, so these stay empty.
	public static string AppId
	{
		get { return string.Empty; }
	}

	public static string UserId
	{
		get { return string.Empty; }
	}

	public static string AccessToken
	{
		get { return string.Empty; }
	}

	public static bool IsLoggedIn
	{
		get { return false; }
	}

	public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null, string authResponse = null)
	{
		if (onInitComplete != null)
		{
			EngineLoop.Post(delegate() { onInitComplete(); });
		}
	}

	public static void Login(string scope = "", FacebookDelegate callback = null)
	{
		AnswerNotAvailable(callback);
	}

	public static void Logout()
	{
	}

	public static void AppRequest(string message, string[] to = null, string filters = "", string[] excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate callback = null)
	{
		AnswerNotAvailable(callback);
	}

	public static void API(string query, Facebook.HttpMethod method, FacebookDelegate callback = null, Dictionary<string, string> formData = null)
	{
		AnswerNotAvailable(callback);
	}

	// The SDK answers on a later frame; the body carries the error as Facebook's error replies do.
	private static void AnswerNotAvailable(FacebookDelegate callback)
	{
		if (callback != null)
		{
			FBResult result = new FBResult("{\"error\":\"" + NOT_AVAILABLE + "\"}", NOT_AVAILABLE);
			EngineLoop.Post(delegate() { callback(result); });
		}
	}
}
