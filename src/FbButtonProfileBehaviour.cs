/*
 * Shows a profile button for linking to Facebook only to non-anonymous users who are not yet
 * linked, and on click sends a convert_user request whose status either records facebookLinked = 1
 * or shows an error.
 */
using CyteTec.Localization;

public class FbButtonProfileBehaviour : UnityEngine.MonoBehaviour {

    private bool IsFbLinked {
        get {
            return GameStats.Instance.Get ("facebookLinked") > 0;
        }
    }

    void OnEnable () {
        EnableFbButton ();
    }
	
    public void OnFacebookStateChange () {
        EnableFbButton ();
    }

    private void EnableFbButton () {
        bool shouldActivate = Backend.instance.IsAnonymous() ? false : !IsFbLinked;
        this.gameObject.SetActive(shouldActivate);
    }
    
    public void OnClick() {
        if (!IsFbLinked) {
            AccountMethods.Instance.FacebookAction (AccountMethods.FacebookActions.convert_user, LinkToFbResponse);
        }
    }
    
    private void LinkToFbResponse (bool ok, BackendResponse response) {

        int result = ok ? (int)response.Response["status"] : -1;
        
        if (result == 0) {
            // Only the stat is set here; the button itself hides the next time OnEnable or
            // OnFacebookStateChange runs.
            GameStats.Instance.Set("facebookLinked", 1);
            
        } else if (result == 2) {
            MessagePopupPredefined.ShowError ("Usuario Repetido");
        } else if (result == 3) {
			MessagePopupPredefined.ShowError ("fb_user_linked");
            
        } else if (result == 5) {
            MessagePopupPredefined.ShowError ("mails_dont_match");
            
		} else {
			// Status 1 and failed calls (-1) both land in this log branch; the progress HUD below
			// is hidden after every outcome.
			UnityEngine.Debug.LogError (response.Error.message);
		}

		ProgressHUD.instance.Hide ();
    }
}
