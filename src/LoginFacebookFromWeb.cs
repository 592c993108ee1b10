/*
 * Sends requests to the hosting web page through Application.ExternalCall and handles string
 * replies. A login reply is split into a Facebook id and a token, stored in FBData and handed to
 * EldeZo. onConnectedFacebook subscribers then receive the callback saved by the latest
 * ConnectToFacebookFromWeb call.
 */
using System;
using UnityEngine;

public class LoginFacebookFromWeb : MonoBehaviour
{
    //Singleton instance
    private static LoginFacebookFromWeb _instance;
    public static LoginFacebookFromWeb instance { get { return _instance; } }


    public EldeZoData FBData { get; private set; }

    private Action<bool, BackendResponse> onDone;

    /// <summary>
    /// data is expected as "id token", split on a single space; for example, "123 abc" gives id
    /// "123" and token "abc". Null or empty data leaves both empty.
    /// </summary>
    public void GetUsersFacebook(string data)
    {
        string fb_id = String.Empty;
        string access_token_facebook = String.Empty;

        if (!String.IsNullOrEmpty(data))
        {
            string[] des = data.Split(' ');
            fb_id = des[0];
            access_token_facebook = des[1];
        }

        FBData = new EldeZoData(fb_id, access_token_facebook);
        EldeZo.instance.SetData(instance.FBData);
        // Passes on the onDone stored by ConnectToFacebookFromWeb, which is null if that was never
        // called.
        if (onConnectedFacebook != null) onConnectedFacebook(onDone);
    }

    void Awake()
    {
        // A second instance is neither registered nor destroyed.
        if (_instance == null)
        {
            _instance = this;
            FBData = new EldeZoData(String.Empty, String.Empty);
            DontDestroyOnLoad(this);
        }
    }

    public delegate void OnConnectedFacebook(Action<bool, BackendResponse> onDone);
    public event OnConnectedFacebook onConnectedFacebook;

    private Action<string> onRecommendationResponse;

    private void FacebookRecommendationResponse(string response)
    {
        if (onRecommendationResponse != null) onRecommendationResponse(response);
    }

    public void RecommendationFriends(string message, string title, Action<string> onDone)
    {
        // Only the latest caller is notified of the response; an earlier one is replaced.
        onRecommendationResponse = onDone;
        // The page receives user id, message and title joined by single spaces.
        Application.ExternalCall("InvitationFriends", EldeZo.instance.UserId + " " + message + " " + title);
    }

    private void ConnectedToFacebook(string data)
    {
        Application.ExternalCall("getUserInfo", "d");
    }

    public void ConnectToFacebookFromWeb(Action<bool, BackendResponse> onDone)
    {
        this.onDone = onDone;


        Application.ExternalCall("LoginFacebook", "f");
    }
}
