/*
 * A client-side chat bot. Init fetches the bot's profile from the backend and fills in its public
 * identity; if the request fails, the bot destroys its own GameObject. Speaking is rate-limited:
 * WantToSpeak is true once the nextSpeak countdown has reached zero and a random roll passes
 * speakProbability. IDidSpeak restarts the countdown, and Update drains it by frame time. Awake
 * sets defaults, so a bot that was never initialised wants to speak whenever asked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChatBotBehaviour : MonoBehaviour
{
    #region public members

    public int Id { get; private set; }

    public string Name { get; private set; }

    public int Level { get; private set; }

    public string Avatar { get; private set; }

    public string Country { get; private set; }

    #endregion

    #region private members

	float speakPeriodSeconds;
	float speakProbability;
    float nextSpeak;

    #endregion

    #region Assignation handlers

    /// <summary>
    /// The properties stay at their defaults until the backend replies; onBotCreated runs only on
    /// success, after Level and the object name are set.
    /// </summary>
    public void Init(int bot_id, float speakPeriodSeconds = 0, float speakProbability = 1, Action onBotCreated = null)
    {
        if (this != null && gameObject != null)
        {
			this.speakPeriodSeconds = speakPeriodSeconds;
			this.speakProbability = speakProbability;

			BackendMethods3.GetUserInfo(bot_id, 1, GameInfo.instance.GameObjects.GetId( "experience_TriviaFun" ).ToString(), "achievement", Config.instance.CONCRETE_GAME_NAME,
			((bool success, BackendResponse response) =>
			                  {
				if (success)
				{
					Id = bot_id;
					Name = response.Response["username"] as string;
					Avatar = response.Response["avatar"] as string;
					Country = response.Response["country"] as string;
					var data = response.Response;
					var experience = data[GameInfo.instance.GameObjects.GetId( "experience_TriviaFun" ).ToString()] as Dictionary<string, object>;
					// Level is derived from the experience amount stored under the TriviaFun
					// experience id, through Account.GetLevelInt.
					var amount = (int)experience["amount"];
					Level = Account.instance.GetLevelInt(amount);
					gameObject.name = "Bot_" + Name;
					
					if (onBotCreated != null)
						onBotCreated();
				}
				else {
					Logging.LogWarning("ChatBotBehaviour. Init: error from backend - GetUserInfo");
					Disconnect();
				}
			}));
		}
	}

	public void Disconnect()
	{
		if (this != null && gameObject != null)
			Destroy(gameObject);
	}

    /// <returns>
    /// True if exists (nextSpeak <= 0f) and it satisfies the probability (random [0,1] < probability) (or it has not any probability (speakProbability == 1.0)</returns>
    public bool WantToSpeak()
    {
        bool want = nextSpeak <= 0f;
        
        if(want)
		{
			// Random.value lies in [0,1], so a probability of 1 passes almost always; a
			// probability of 0.25 lets about one call in four through once the countdown ends.
			want = UnityEngine.Random.value < speakProbability;
        }
		
		return want;
    }

    public void IDidSpeak()
    {
        // With a period of 3600 the bot stays silent for an hour of scaled game time; a period of
        // 0 leaves it free to speak on the next check.
        nextSpeak = speakPeriodSeconds;
    }

    /// <summary>
    /// Unity messages
    /// </summary>
    private void Awake()
    {
		speakPeriodSeconds = 0f;
		speakProbability = 1f;
		nextSpeak = 0f;
    }

    private void Update()
    {
		if (nextSpeak > 0f)
		{
			// The countdown can drop below zero, which WantToSpeak treats the same as zero.
			nextSpeak -= Time.deltaTime;
		}
    }

    #endregion
}
