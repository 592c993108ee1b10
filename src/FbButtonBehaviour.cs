/*
 * Handles a Facebook button. A click links the current account to Facebook, or opens a configured
 * Facebook page if the account is already registered through Facebook. The link request goes
 * through AccountMethods.FacebookAction. Its callback maps the backend "status" code either to a
 * success path or to an error popup. On success it switches the logged user, reports login
 * success, records facebookLinked = 1 and shows a popup. CreateFacebookUser applies the same
 * status mapping to the create_user action, and on success also stores the returned user id and
 * the selected gender.
 */
using CyteTec.Localization;

public class FbButtonBehaviour : UnityEngine.MonoBehaviour {
	
	public void OnClick() {
		if (!Backend.instance.IsRegisterBy (RegisterType.fb)) {
			ConvertUserToFacebook();	
		} else {
			OpenFacebookWeb ();
		}
	}

    private void OpenFacebookWeb() {
        // A missing or non-string config value becomes null through the as cast, and the empty
        // check below then skips opening anything.
        string fbUrl = ConfigAsset.Instance.GetValue ("fb_url") as string;

        if (!string.IsNullOrEmpty (fbUrl)) {
            CyteTec.Application.Application.OpenURL (fbUrl, true);
        }
    }
	
	private void ConvertUserToFacebook () {
        AccountMethods.Instance.FacebookAction (AccountMethods.FacebookActions.convert_user, delegate (bool ok, BackendResponse response) {
            // A failed call becomes -1, which no branch matches, so it reaches the final else and
            // shows the connection retry popup; status 4 and any other unlisted code end up there
            // too.
            int result = ok ? (int)response.Response["status"] : -1;
            
            if (result == 0) {
                Account.instance.ChangeLoggedUser();
                
                StartGameManagerBehaviour.instance.LoginSuccessful();
                GameStats.Instance.Set("facebookLinked", 1);
                string successful = Localization.Localize ("success_facebook");
                MessagePopupBehaviour.instance.Show ("success", successful, null, "Cerrar", null, null, null, true, false);
            } else if (result == 1) {
                MessagePopupPredefined.ShowError ("Email Repetido");
            } else if (result == 2) {
                MessagePopupPredefined.ShowError ("Usuario Repetido");
            } else if (result == 3) {
                // Status 3 also logs out of the Facebook SDK session before the error popup shows.
                FB.Logout();
                MessagePopupPredefined.ShowError ("fb_user_registered");
            } else if (result == 5) {
                MessagePopupPredefined.ShowError ("mails_dont_match");
            } else {
                MessagePopupPredefined.ShowConnectionTrial ();
            }
        });
	}

	private void CreateFacebookUser() {
        AccountMethods.Instance.FacebookAction (AccountMethods.FacebookActions.create_user, delegate (bool ok, BackendResponse response) {
            int result = ok ? (int)response.Response["status"] : -1;
            
            if (result == 0) {
                string gender = Account.instance.GenderSelected;
                Account.instance.userid = response.Response["userId"].ToString ();
                Account.instance.SetUserValue ("gender", gender);
                
                StartGameManagerBehaviour.instance.LoginSuccessful();

                Account.instance.ChangeLoggedUser();
                GameStats.Instance.Set("facebookLinked", 1);
                
                string successful = Localization.Localize ("success_facebook");
                MessagePopupBehaviour.instance.Show ("success", successful, null, "Cerrar", null, null, null, true, false);
            } else if (result == 1) {
                MessagePopupPredefined.ShowError ("Email Repetido");
            } else if (result == 2) {
                MessagePopupPredefined.ShowError ("Usuario Repetido");
            } else if (result == 3) {
                FB.Logout();
                MessagePopupPredefined.ShowError ("fb_user_registered");
            } else if (result == 5) {
                MessagePopupPredefined.ShowError ("mails_dont_match");
            } else {
                MessagePopupPredefined.ShowConnectionTrial ();
            }
        });
	}	
}
