using UnityEngine;
using System.Collections;
using CyteTecPlatform;
using CyteTec;
using CyteTecServices.ReturningService;
using SmartFox2X;
using System.Collections.Generic;
using System;
using System.Timers;

/// <summary>
/// Polls the backend for server events, adds new ones to the chat table and lets simulated bots
/// answer them.
/// </summary>
public class ChatEventsBehaviour : MonoBehaviour {

	const string PROGID_NUM_BOTS="number_bots_chat";

	public float LastEventsFrequency = 10.0f;

	bool shouldLastEventsCheck;
	
	public long lastEventId = 0;
	
	public float nextLastEventsCheck = 0.0f;

	public bool checkNow = false;

	//BOTs
	public ChatBotManager chatBotManager;

	ChatBehaviour chatComponent;

	GameObject chatTable;

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake(){
		chatTable = transform.FindChild("ChatGridPanel/ChatTable").gameObject;
		chatComponent = transform.GetComponent<ChatBehaviour>();
		if(null==chatComponent){
			Logging.LogError("Not exist Chatbehaviour Component to ChatEventsBehaviour");
		}
	}

	/// <summary>
	/// Init ROutiness
	/// </summary>
	void OnEnable () {
		
		SetShouldCheckLastEvents(true);

		//BOTs
		chatBotManager = new ChatBotManager();
		// The bot count comes from game config; a missing or unparsable value gives 1.
		int numBots = SecurestringConverter.toInt(GameInfo.instance.GetValue(PROGID_NUM_BOTS, "config", null) as string,1);
		chatBotManager.CreateNewChatBot(numBots);
	}

	/// <summary>
	/// Force the first request
	/// </summary>
	void Start(){
		// Resets the last seen id so the first poll treats every returned event as new.
		ForceLastEvents();
	}

	/// <summary>
	/// Process for each frame
	/// </summary>
	void Update () {

		if(checkNow){
			ForceLastEvents();
			checkNow=false;
		}

		// check latest event
		if(ShouldCheckLastEvents()){
			// Clears the flag before the request so only one request is pending; the callback sets
			// it again.
			SetShouldCheckLastEvents(false);
			GetLastEvents();
		}

		// The countdown runs between polls; a check happens only once it reaches zero.
		if(nextLastEventsCheck>0.0f){
			nextLastEventsCheck-=Time.deltaTime;
		}

	}

	/// <summary>
	/// Checks if the event exists
	/// </summary>
	/// <param name="chatEvent"></param>
	/// <param name="listEvents"></param>
	/// <returns></returns>
	bool ExistEvent(Dictionary<string, object> chatEvent, List<object> listEvents) {
		bool result = false;

		int i = 0;
		if(null!=listEvents){
			while (!result && i < listEvents.Count) {
				Dictionary<string,object> objectToCompare = listEvents[i] as Dictionary<string,object>;
				//first check if it's the same event
				if ((string)objectToCompare["id"] == (string)chatEvent["id"] &&
				    (string)objectToCompare["date"]==(string)chatEvent["date"]) {
					result = true;
				}
				i += 1;
			}
		}else{
			return false;
		}

		return result;
	}


	/// <summary>
	/// Gets the last events.
	/// </summary>
	void GetLastEvents(){
		BackendMethods.GetLastEvents(
			(result, response)=>{
			if(result){
				ProcessEvents(response.Response ["events"] as List<object>);
			}
			// Polling is rearmed even when the request fails, so a failure only delays the next
			// try by LastEventsFrequency.
			SetShouldCheckLastEvents(true);
			return;
		});
	}

	/// <summary>
	/// Processes the events.
	/// </summary>
	/// <param name="events">Events.</param>
	void ProcessEvents(List<object> events){

		if(null!=events && gameObject!=null){

			// I will walk from the last event to the first
			List<object>.Enumerator enumerator = events.GetEnumerator();
			// Events are assumed newest first; the first id becomes the new high-water mark.
			if(enumerator.MoveNext()){
				Dictionary<string,object> firstEvent = enumerator.Current as Dictionary<string,object>;

				//track first element
				long firstId = GetEventId(firstEvent);

				do{
					Dictionary<string,object> chatEvent = enumerator.Current as Dictionary<string,object>;
					long eventId=SecurestringConverter.toLong(
						SecureDictionaryAccesor.GetValue<string>(
							enumerator.Current as IDictionary,
					"id",null), long.MinValue);

					// Stops at the first event already seen. An unparsable id becomes
					// long.MinValue and also stops the walk.
					if (lastEventId >= eventId) {
						break;
					}
					AddEvent(chatEvent);
					
				}while(enumerator.MoveNext());
			
				// update index
				lastEventId=firstId;
			}

		}
	
	}

	long GetEventId(IDictionary lastEvent){

		long result = SecurestringConverter.toLong(
			SecureDictionaryAccesor.GetValue<string>(lastEvent,
		                                         "id",null), long.MinValue);
		if(long.MinValue==result){
			Logging.LogWarning("Wrong event: {0}",MiniJSON.JsonEncode(lastEvent));
		}

		return result;

	}

	/// <summary>
	/// Adds the event to the Chat
	/// </summary>
	/// <param name="data"></param>
	void AddEvent(Dictionary <string,object> data){
		
		// Events that arrive while the chat is inactive are dropped but still count as seen.
		if(gameObject.activeSelf){
			string header = data["header"] as string; 
			string message = data["text"] as string;

			string iconUrl = data["img"] as string;
			string title = data["title"] as string;
			bool isThisGame = data["gameName"] as string == Config.instance.CONCRETE_GAME_NAME;
			string url = data["url"] as string;

			GameObject g = ChatEntryEventBehaviour.InstantiateNew(
				header, message, iconUrl, title, isThisGame, url);

			// The name is padded to five digits so name order matches arrival order. Example:
			// count 42 gives "00042_ChatEvent".
			g.name=chatComponent.Count.ToString().PadLeft(5,'0') + "_ChatEvent";
			g.transform.parent = chatTable.transform;
			g.transform.localPosition=Vector3.zero;
			g.transform.localRotation=Quaternion.identity;
			g.transform.localScale=Vector3.one;
			// The counter goes up only after naming, so each entry takes the previous count.
			chatComponent.Count++;
			chatTable.GetComponent<UITablePositioned>().Reposition();



			//Bots reaction to the new Event
			string response=null;
			ChatBotBehaviour bot=chatBotManager.GetSpeakerBot();
			if(null!=bot){
				//they can speak depend in some circumstances
				response = chatBotManager.GetMessage((data["title"] as string));
			}

			// A bot answers only if one is free to speak and a reply exists for the event title.
			if(!string.IsNullOrEmpty(response)){
				StartCoroutine(AddBotMessage(bot, response, UnityEngine.Random.Range(3f,5f)));
			}

		}
		
	}

	public IEnumerator AddBotMessage(ChatBotBehaviour bot, string message, float waitToPublish) {
		//start goes back in queue
		bot.IDidSpeak();
		
		//wait
		yield return new WaitForSeconds (waitToPublish);
		chatComponent.AddMessage(bot.Id, bot.Name, bot.Level, message, false, bot.Avatar, bot.Country, gameObject);
	}



	/// <summary>
	/// Raises the disable event.
	/// </summary>
	void OnDisable () {
		SetShouldCheckLastEvents(false);
		chatBotManager.DisconnectBots();
	}
	
	/// <summary>
	/// Forces the last events.
	/// </summary>
	public void ForceLastEvents(){
		// Zero means any positive id is treated as new.
		lastEventId=0;
		SetShouldCheckLastEvents(true);
		nextLastEventsCheck = 0.0f;
	}
	
	/// <summary>
	/// Sets the should check last events.
	/// Post-Conditions: Enqued the next last event query
	/// </summary>
	/// <param name="shouldCheck">If set to <c>true</c> should check.</param>
	private void SetShouldCheckLastEvents(bool shouldCheck) {
		shouldLastEventsCheck = shouldCheck;
		// Every call restarts the countdown, so the next poll waits a full LastEventsFrequency.
		nextLastEventsCheck = LastEventsFrequency;
	}
	
	/// <summary>
	/// Determines whether this instance should check last events.
	/// Pre-Conditions: every LastEventsFrequency seconds
	/// </summary>
	/// <returns><c>true</c> if this instance should check last events; otherwise, <c>false</c>.</returns>
	bool ShouldCheckLastEvents() {
		return shouldLastEventsCheck && nextLastEventsCheck <= 0.0f;
	}

}
