/*
 * Shows one user's row in the ranking list: position, nick, points, level, achievements, avatar
 * and country flag. A factory creates the row from the "Ranking/User" prefab, either with only a
 * user id, so Start fetches the user's info for the current ranking period, or with info already
 * loaded. LoadInfo starts two texture downloads and fills the labels. A stack used as a counter
 * tracks these three pieces, and onLoadFinish receives the UserId once the last one ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using CyteTec.Localization;

public class RankingUserBehaviour : MonoBehaviour
{
    UITexture textureIcon;
    /// <summary>
    /// True unless the row was built from an already-loaded UserInfo.
    /// </summary>
    bool needsLoadUserInfo = true;
    Action<int> onLoadFinish;
    /// <summary>
    /// Holds only nulls; its Count is the number of loading steps still pending.
    /// </summary>
    Stack<object> processControl;

    public int UserId
    {
        get;
        private set;
    }

    public int Position
    {
        get;
        private set;
    }

    public int Points
    {
        get;
        private set;
    }

    public UserInfo userInfo
    {
        get;
        private set;
    }

    public bool NeedsLoadUserInfo
    {
        get { return needsLoadUserInfo; }
        private set { needsLoadUserInfo = value; }
    }

    public static GameObject NewInstance(int userId, int position, int points, Action<int> onLoadFinish = null)
    {
        // The factory sets its values after Instantiate, so they are in place by the time Start
        // runs.
        GameObject gameObject = Instantiate(Resources.Load("Ranking/User")) as GameObject;
        RankingUserBehaviour component = gameObject.GetComponent<RankingUserBehaviour>();
        component.UserId = userId;
        component.Position = position;
        component.Points = points;
        component.onLoadFinish = onLoadFinish;
        return gameObject;
    }

    public static GameObject NewInstance(UserInfo user, int position, int points, Action<int> onLoadFinish = null)
    {
        GameObject gameObject = Instantiate(Resources.Load("Ranking/User")) as GameObject;
        RankingUserBehaviour component = gameObject.GetComponent<RankingUserBehaviour>();
        // Replaces the empty UserInfo that Awake created during Instantiate.
        component.userInfo = user;
        component.NeedsLoadUserInfo = false;
        component.UserId = user.userId;
        component.Points = points;
        component.Position = position;
        component.onLoadFinish = onLoadFinish;
        return gameObject;
    }

    void Update()
    {
    }

    void Awake()
    {
        userInfo = new UserInfo();
        processControl = new Stack<object>();
        textureIcon = transform.FindChild("Avatar/Icon").GetComponent<UITexture>();
    }

    void ShowInfo()
    {
        // Reloads the user for the weekly period before opening the friend profile, and shows a
        // connection popup if that fails.
        if (userInfo.userId != UserInfo.NO_USERID)
        {
            userInfo.LoadInfo3(UserId, GameInfo.instance.GameObjects.GetId("experience_TriviaFun"),
                Config.instance.CONCRETE_GAME_NAME, "experience_TriviaFun", "achievement", (int)RankingPeriods.weekly, (result) =>
                {
                    if (result)
                    {
                        FriendProfileBehaviour.Instance.Show(userInfo);
                    }
                    else
                    {
                        MessagePopupPredefined.ShowNeedConnection();
                    }
                }
                );
        }
    }

    void Start()
    {
        // A position of zero or less shows as "?".
        transform.FindChild("Position").GetComponent<MultiLabel>().text = (Position > 0) ? Position.ToString() : "?";

        if (needsLoadUserInfo)
        {
            userInfo.LoadInfo3(UserId, GameInfo.instance.GameObjects.GetId("experience_TriviaFun"),
                Config.instance.CONCRETE_GAME_NAME, "experience_TriviaFun", "achievement", (int)RankingBehaviour.Instance.Period, (result) =>
                {
                    if (result)
                    {
                        LoadInfo();
                    }
                    else
                    {
                        Debug.LogError(Backend.instance.lastError);
                        // Clears every pending step; with nothing pushed yet, the callback still
                        // fires, so the list is not left waiting on this row.
                        ProcessControlRemove(processControl.Count);
                    }
                }
            );
        }
        else
        {
            // The info is already present, so filling the row is only deferred to the end of the
            // frame.
            StartCoroutine(LoadAfterEndOfFrame(() => LoadInfo()));
        }
    }

    IEnumerator LoadAfterEndOfFrame(Action onDone = null)
    {
        yield return new WaitForEndOfFrame();

        if (onDone != null)
            onDone();
    }

    void LoadInfo()
    {
        // One step each for the avatar, the flag and the label fill; each ends with one
        // ProcessControlRemove.
        ProcessControlAdd(3);

        Texture2DCached.NewInstance().CacheUrl((string)userInfo.GetValue("avatar"), avatarTexture =>
        {
            if (avatarTexture != null &&
				textureIcon != null)
            {
				Vector3 dims = textureIcon.transform.localScale;
				// Scales the avatar down to fit the icon's scale and never up. Example: a 100x100
				// icon and a 200x50 texture give wRatio 0.5 and hRatio 1, so fRatio 0.5 and the
				// scale is 100x25.
				float wRatio = avatarTexture.width > dims.x? dims.x / avatarTexture.width: 1;
				float hRatio = avatarTexture.height > dims.y? dims.y / avatarTexture.height: 1;
				float fRatio = Math.Min(wRatio, hRatio);
				
				textureIcon.mainTexture = avatarTexture;
				textureIcon.transform.localScale = new Vector2(avatarTexture.width * fRatio, avatarTexture.height * fRatio);
				
            }
            ProcessControlRemove();
        });

        // Unity's equality makes a destroyed row compare equal to null, so the labels are filled
        // only while the row exists.
        if (this != null)
        {
			string urlFlag = Account.GetFlagUrl((string)userInfo.GetValue("country"));
            Transform flag = transform.FindChild("Avatar/Bandera");

			Texture2DCached.NewInstance().CacheUrl( urlFlag, texture =>
			{
                // The flag may arrive after the row is destroyed, so it is checked again here.
                if (texture != null && this != null)
                {
                    flag.GetComponent<UITexture>().mainTexture = texture;
                }
				ProcessControlRemove();
			});

            Dictionary<string, object> Experiencedictionary = (Dictionary<string, object>)userInfo.GetValue(GameInfo.instance.GameObjects.GetId("experience_TriviaFun").ToString());

            // Experience decides the level label, while the points label shows the Points passed
            // to the factory.
            int exp = (int)Experiencedictionary["amount"];

            transform.FindChild("Nick").GetComponent<UILabel>().text = userInfo.GetValue("username").ToString();

            string status = Localization.Localize("PUNTOS");

            // "N0" groups thousands by the current culture. Example: 12345 becomes "12,345" in an
            // English culture.
            transform.FindChild("Points").GetComponent<UILabel>().text = Points.ToString("N0", Localization.instance.CurrentCultureInfo) + " " + status;
            transform.FindChild("Position").GetComponent<MultiLabel>().text = (Position > 0) ? Position.ToString() : "?";            
            Dictionary<string, object> dictionaryCount = (Dictionary<string, object>)userInfo.GetValue("count");
            transform.FindChild("Avatar/Level/Label").GetComponent<UILabel>().text = Account.instance.GetLevelInt(exp).ToString();
            transform.FindChild("Achivements/Label").GetComponent<UILabel>().text = dictionaryCount["achievement"].ToString();

            ProcessControlRemove();
        }
    }

    /// <summary>
    /// Each Add must be matched by a later Remove; Stack.Pop throws on an empty stack.
    /// </summary>
    void ProcessControlAdd(int processes = 1)
    {
        lock (processControl)
        {
            for (int i = 0; i < processes; i++)
            {
                processControl.Push(null);
            }
        }
    }

    void ProcessControlRemove(int processes = 1)
    {
        lock (processControl)
        {
            for (int i = 0; i < processes; i++)
            {
                processControl.Pop();
            }

            // Fires each time a removal leaves the counter empty.
            if (processControl.Count <= 0 && onLoadFinish != null)
            {
                onLoadFinish(UserId);
            }
        }
    }
}
