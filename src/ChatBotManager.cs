using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ChatBotManager will create the capacity for create bots on client frame,
/// That is about an delegation for backend and real-data (more info game components)
/// Former  implementation was all on backed hands.
/// </summary>
public class ChatBotManager
{
	/// <summary>
	/// One hour, used when the config value is missing or unparsable.
	/// </summary>
	private const float DEFAULT_BOT_SPEAK_PERIOD = 3600.0f; // Default period for each bot to send a message (by query or blackboard)
	private const float DEFAULT_BOT_SPEAK_PROBABILITY = 1.0f; // Default probability for each bot to send a message
	
	private const string PROGID_BOT_SPEAK_PERIOD = "TIME_BETWEEN_MESSAGES";
	private const string PROGID_BOT_SPEAK_PROBABILITY = "randomize_chat_response";

	List<ChatBotBehaviour> chatBots = new List<ChatBotBehaviour>();
	List<string> chatIdMessages;
	float botSpeakPeriod;
	float botSpeakProbability;
	public ChatBotBehaviour LastBotSending;
	private bool canCteate = true;
		
	public ChatBotManager()
	{
		InitChatMessages();
		botSpeakPeriod = SecurestringConverter.toFloat(GameInfo.instance.GetValue(PROGID_BOT_SPEAK_PERIOD, "config", null) as string, DEFAULT_BOT_SPEAK_PERIOD);
		botSpeakProbability = SecurestringConverter.toFloat(GameInfo.instance.GetValue(PROGID_BOT_SPEAK_PROBABILITY, "config", null) as string, DEFAULT_BOT_SPEAK_PROBABILITY);
	}

	/// <summary>
	/// Builds a trailing-comma list, e.g. bots 5 and 9 give "5,9,"; empty when there are no bots.
	/// </summary>
	private string CurrentChatBotsIds()
	{
		string ret = string.Empty;
		foreach (var chatBot in chatBots)
		{
			ret += chatBot.Id + ",";
		}
		return ret;
	}

	private void InitChatMessages()
	{
		var list = GameInfo.instance.GameObjects.GetIdsByType("botphrases");
		chatIdMessages = new List<string>();
		foreach(var item in list)
		{
			var phrase = GameInfo.instance.GameObjects[item];
			if (phrase != null)
				chatIdMessages.Add(phrase["name"].ToString());
		}
	}
	
	public void CreateNewChatBot(int numBots = 1)
	{
		// Current ids are sent so the backend can avoid returning bots already present.
		var opponents = CurrentChatBotsIds();
		BackendMethods.GetOpponents(opponents, numBots,
		                            ((bool success, BackendResponse response) =>
		 {
			if (success)
			{
				var chatBotsList = response.Response["opponents"] as List<object>;
				if (chatBotsList != null)
				{
					// Each element is unboxed to int; a non-int entry throws InvalidCastException.
					foreach (int chatBotId in chatBotsList)
					{
						// Checked per bot in the callback, so stopping also prevents bots from a
						// request still in flight.
						if (canCteate)
						{
							var chatBot = new GameObject();
							var newChatBot = chatBot.AddComponent<ChatBotBehaviour>();
							// Initialize ChatBot with desired period and probability to speak and with the callback to execute after the created funcionts
							// A bot whose info arrives after DisconnectBots is disconnected, not added.
							newChatBot.Init(chatBotId, botSpeakPeriod, botSpeakProbability, new Action(() => { if (canCteate) chatBots.Add(newChatBot); else newChatBot.Disconnect(); }));
						}
					}
				}
				else
				{
					Logging.LogWarning("ChatBot. CreateNewChatBot: no opponents avalable");
				}
			}
			else {
				Logging.LogWarning("ChatBot. CreateNewBots: error from backend - GetOpponents");
			}
		}));
	}

	public void StopChatBotCreation()
	{
		canCteate = false;
	}
	
	public void DisconnectBot(ChatBotBehaviour bot)
	{
		bot.Disconnect();
		chatBots.Remove(bot);
	}
	
	public void DisconnectBots()
	{
		canCteate = false;
		// Removes from the front each time, so the loop ends once every bot is disconnected and
		// removed.
		while (chatBots.Count > 0)
		{
			DisconnectBot(chatBots[0]);
		}
	}

	/// <returns>The First ChatBot for speaking (random probability on every bot is implicit)</returns>
	public ChatBotBehaviour GetSpeakerBot()
	{
		ChatBotBehaviour ret = null;
		
		List<ChatBotBehaviour> canSpeakBots = new List<ChatBotBehaviour>();
		foreach (ChatBotBehaviour cbb in chatBots)
		{
			// WantToSpeak rolls its probability here, so a bot can be skipped even when its
			// countdown is over.
			if (cbb.WantToSpeak())
			{
				canSpeakBots.Add(cbb);
			}
		}
		
		if (canSpeakBots.Count > 0)
		{
			ret = canSpeakBots[UnityEngine.Random.Range(0, canSpeakBots.Count)]; // Ramdom on max => max - 1
		}
		
		return ret;
	}

	public string GetMessage(params object[] parameters)
	{
        String chatPhraseMessage = null;
		
		// With no phrases configured this returns an empty string instead of failing.
		if (chatIdMessages.Count > 0)
		{
			int index = UnityEngine.Random.Range(0, chatIdMessages.Count);

			chatPhraseMessage = CyteTec.Localization.Localization.Localize(chatIdMessages[index], parameters);
		}
		
		return chatPhraseMessage != null ? chatPhraseMessage : string.Empty;
	}
}
