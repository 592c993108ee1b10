/*
 * Runs Facebook-backed account actions and reports every outcome through one callback shaped like
 * a backend reply. FacebookAction picks the path. invite_friends opens a Facebook app request and
 * builds its answer locally, without calling the backend. Every other action goes to
 * SendFacebookAction, after a Facebook login when no session is open. SendFacebookAction sends the
 * Facebook id and token together with the id_Affiliate and community fields of the shared
 * Instance, so those fields should be set first. A Facebook error, or a login that ends without a
 * session, reaches the callback through FacebookFailed as a failed response.
 */
using System;
using System.Collections.Generic;

using CyteTec.Localization;

/// <summary>
/// Account calls that go through Facebook: the user signs in to Facebook first, then the backend
/// gets the Facebook id and token under the action "FacebookAction".
/// </summary>
public class AccountMethods
{
    /// <summary>
    /// Only members other than invite_friends reach the backend, and they are sent by their
    /// ToString name, so renaming one changes the text the backend receives.
    /// </summary>
    public enum FacebookActions
    {
        login_fb,
        convert_user,
        create_user,
        invite_friends
    }

    /// <summary>
    /// The permission requested when FacebookAction has to open a login.
    /// </summary>
    private const string FACEBOOK_SCOPE = "email";

    /// <summary>
    /// Created on the first read of Instance and reused after that, so id_Affiliate and community
    /// set on it stay in effect for later actions.
    /// </summary>
    private static AccountMethods INSTANCE;

    /// <summary>
    /// Sent as "idAffiliate" with every backend Facebook action, as decimal text; it is 0 until
    /// assigned.
    /// </summary>
    public int id_Affiliate;
    /// <summary>
    /// Sent as "community" with every backend Facebook action; it is null until assigned.
    /// </summary>
    public string community;

    private AccountMethods()
    {
    }

    public static AccountMethods Instance
    {
        get
        {
            if (INSTANCE == null)
                INSTANCE = new AccountMethods();
            return INSTANCE;
        }
    }

    public void FacebookAction(FacebookActions action, Action<bool, BackendResponse> callback)
    {
        // An invitation never calls the backend. The reply is built here, with "result" true and
        // the decoded Facebook payload under "response".
        if (action == FacebookActions.invite_friends)
        {
            string message = Localization.Localize("recommendation_fb_message");
            string title = Localization.Localize("recommendation_fb_title");
            FB.AppRequest(message, null, string.Empty, null, null, Account.instance.UserName, title, delegate(FBResult result) {
                if (string.IsNullOrEmpty(result.Error))
                {
                    // Result text that does not decode to a JSON object leaves an empty dictionary
                    // under "response", so a caller that reads it finds a dictionary rather than
                    // null.
                    Dictionary<string, object> payload = MiniJSON.JsonDecode(result.Text) as Dictionary<string, object>;
                    Dictionary<string, object> raw = new Dictionary<string, object>() {
                        {"result", true},
                        {"response", payload != null ? payload : new Dictionary<string, object>()}
                    };
                    callback(true, new BackendResponse(raw, null));
                }
                else
                    FacebookFailed(result.Error, callback);
            });
        }
        else if (FB.IsLoggedIn)
        {
            // An open session skips the login dialog and goes straight to the backend.
            SendFacebookAction(action, callback);
        }
        else
        {
            FB.Login(FACEBOOK_SCOPE, delegate(FBResult result) {
                // A login can return with no error and still have no session. That case is
                // reported with a cancel message instead of an empty error.
                if (string.IsNullOrEmpty(result.Error) && FB.IsLoggedIn)
                    SendFacebookAction(action, callback);
                else
                    FacebookFailed(string.IsNullOrEmpty(result.Error) ? "Facebook login cancelled" : result.Error, callback);
            });
        }
    }

    private void SendFacebookAction(FacebookActions action, Action<bool, BackendResponse> callback)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>() {
            {"facebookAction", action.ToString()},
            {"fbId", FB.UserId},
            {"accessToken", FB.AccessToken},
            {"idAffiliate", id_Affiliate.ToString()},
            {"community", community}
        };
        // Only convert_user adds the current account's user id to the parameters.
        if (action == FacebookActions.convert_user)
            parameters["userId"] = Account.instance.userid;
        BackendMethods.Invoke("FacebookAction", parameters, callback);
    }

    /// <summary>
    /// A Facebook failure answers like a failed backend call, with the unknown error code.
    /// </summary>
    private static void FacebookFailed(string message, Action<bool, BackendResponse> callback)
    {
        // Mirrors a backend error dictionary: the code of the UNKNOWN kind, type "FacebookError"
        // and the Facebook message. The same data goes both into the BackendError and under
        // "message" in the raw reply.
        BackendErrorsEnum unknown = BackendErrorsEnum.GetErrorEnum(BackendErrorsTypes.UNKNOWN);
        Dictionary<string, object> errorData = new Dictionary<string, object>() {
            {"code", unknown.code},
            {"type", "FacebookError"},
            {"message", message}
        };
        BackendError error = new BackendError();
        error.Set(errorData);
        Dictionary<string, object> raw = new Dictionary<string, object>() {
            {"result", false},
            {"message", errorData}
        };
        callback(false, new BackendResponse(raw, error));
    }
}
