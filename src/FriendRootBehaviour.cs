/*
 * Builds one friend row in the achievements list from a UserInfo record. NewInstance instantiates
 * the row prefab and stores the record before Start runs. Start fills in level, nick, avatar and
 * flag, then subscribes to the friend profile's removal event. When that event names this row's
 * user id, the row asks the achievements list to remove it, and OnDestroy drops the subscription.
 */
using System;
using System.Collections.Generic;
using FacebookClient;
using DallaBexRest;
using CyteTec;
using CyteTec.Localization;
using UnityEngine;

public class FriendRootBehaviour : MonoBehaviour

{
    public delegate void onFriendRemoved();

    public UserInfo userInfo { get; private set; }

    public float maxImagenWidth;
    public float maxImagenHeight;

    public FriendRootBehaviour.onFriendRemoved OnFriendRemoved;
    
    /// <summary>
    /// Returns null when the prefab cannot be instantiated or lacks this component; in the latter
    /// case the clone is destroyed so no orphan row stays in the scene.
    /// </summary>
    public static GameObject NewInstance(UserInfo userInfo) {
        
        GameObject obj = Instantiate(Resources.Load("Achieve/FriendRoot")) as GameObject;
        
        if (obj != null)
        {
            FriendRootBehaviour instance = obj.GetComponent<FriendRootBehaviour>();
            if (instance != null)
            {
                instance.userInfo = userInfo;
            }
            else
            {
                Destroy(obj);
                obj = null;
            }
        }

        return obj;
    }

    void Start()
    {
		// Experience entries are keyed by the game object id turned into a string; the entry's
		// amount is cast to int and mapped to a level by Account.
		Dictionary<string, object> trivia = (Dictionary<string, object>)userInfo.GetValue(GameInfo.instance.GameObjects.GetId("experience_TriviaFun").ToString());
        string nick = userInfo.GetValue("username") != null ? (string)userInfo.GetValue("username") : null;
        int exp = (int)trivia["amount"];
        int lvl = Account.instance.GetLevelInt(exp);
        string country = userInfo.GetValue("country") != null ? (string)userInfo.GetValue("country") : null;
        string avatar = userInfo.GetValue("avatar") != null ? (string)userInfo.GetValue("avatar") : null;

        transform.FindChild("Friend/Avatar/Icon").GetComponent<Texture2DCached>().SetUrl(avatar,
            (Texture avatarTexture) =>
            {
                if (avatarTexture != null)
                {
                    // Scales down only and keeps the aspect ratio: with a 100x100 limit, a 200x50
                    // texture gives ratios 0.5 and 1, the smaller 0.5 wins, and the icon becomes
                    // 100x25. Textures within the limit keep their own size.
                    float widthRelation = avatarTexture.width > maxImagenWidth ? maxImagenWidth/avatarTexture.width : 1;
                    float heigthRelation = avatarTexture.height > maxImagenHeight ? maxImagenHeight/avatarTexture.height : 1;
                    float realtionToApply = Math.Min(widthRelation, heigthRelation);

                    transform.FindChild("Friend/Avatar/Icon").localScale = new Vector2(avatarTexture.width * realtionToApply,
                        avatarTexture.height*realtionToApply);
                }
            });

        string flagUrl = Account.GetFlagUrl((string)userInfo.GetValue("country"));

	    Transform flag = transform.FindChild("Friend/Avatar/Bandera");

        Texture2DCached.NewInstance(null, true).CacheUrl(flagUrl,
                                                        delegate(Texture texture)
                                                            {
                                                                // The flag download can finish after this row is
                                                                // destroyed; Unity's null comparison on a destroyed
                                                                // object is then true, so the assignment is skipped.
                                                                if (texture != null && this != null)
                                                                {
                                                                    flag.GetComponent<UITexture>().mainTexture = texture;
                                                                }
                                                            });

        transform.FindChild("Friend/Level/Label").GetComponent<UILabel>().text = lvl + "";
        transform.FindChild("Friend/Nick/Label").GetComponent<UILabel>().text = nick;

        FriendProfileBehaviour.Instance.OnFriendRemoved += RemoveMyself;
    }

    void OnDestroy()
    {
        // Unsubscribing keeps the profile's event from calling back into a destroyed row.
        FriendProfileBehaviour.Instance.OnFriendRemoved -= RemoveMyself;
    }

    private void ShowFriendProfile()
    {
        FriendProfileBehaviour.Instance.Show(userInfo.userId);
    }

    private void RemoveMyself(int idUser)
    {
        if(userInfo.userId == idUser)
            AchivementsBehaviour.instance.RemoveFriend(gameObject);
    }
}
