/*
 * Tracks a player's experience and two bonus amounts during an online trivia match. At game end it
 * records win statistics and asks the backend for rewards, which it shows under a UI table.
 * Counters are raised by the Inc and Wins methods, and bonus B is derived from the other two by
 * CalculateBonusB. SaveXP starts the end-of-game flow, reading match settings from the
 * SFSController on the same GameObject. When a competition id is given, it walks a chain of
 * backend callbacks that spends one competition round and credits reward experience to the
 * player's team and to the player; a failed step falls back to a plain reward request.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PointReward : MonoBehaviour{
	/// <summary>
	/// Running match totals: GetTotalXP sums xp, bonusA and bonusB, and Reset sets all three to
	/// zero.
	/// </summary>
	private int bonusA, xp, bonusB, position, numberPlayers;
	/// <summary>
	/// Win counts for quick and classic rounds, added to GameStats by SaveXP; a nonzero count in
	/// either one also adds one to the wins stat.
	/// </summary>
	private int quickWins, classicWins;
	private int nReward;
	/// <summary>
	/// Game name sent in the endgame reward context, either rapido or clasico; it stays null for
	/// any other gameplay mode.
	/// </summary>
	private string modeGame;
	/// <summary>
	/// Its ResponsesManager supplies the rights count placed in the endgame reward context.
	/// </summary>
	private GameObject gMenuPlaying;

	void Start(){
	}

	void Awake(){
		gMenuPlaying = GameObject.Find ("MenuPlayingScreen");

		// Awake runs before Start, so modeGame is set before any reward request reads it.
		if (this.gameObject.GetComponent<SFSController> ().gameplayMode == "TrivialQuickRoundOnline") {
			modeGame = "rapido";
		} else if (this.gameObject.GetComponent<SFSController> ().gameplayMode == "TrivialClassicOnline") {
			modeGame = "clasico";
		}
	}

	void Update(){
	}

	/*****************************************************************/
	/**************************AUX FUNCTIONS**************************/
	/*****************************************************************/

	public int GetBonusA(){
		return bonusA;
	}

	public int GetBonusB(){
		return bonusB;
	}

	public int GetXP(){
		return xp;
	}

	public void IncBonusA(int inc){
		bonusA +=inc;
	}

	public void IncBonusB(int inc){
		bonusB += inc;
	}

	public void IncXP(int inc){
		xp += inc;
	}

	public void Show(){
		Debug.Log ("XP Ganada :" + xp.ToString ());
		Debug.Log ("Bonus tipo A :" + bonusA.ToString ());
		Debug.Log ("Bonus tipo B :" + bonusB.ToString ());
	}

  public void Reset()
  {
    bonusA = 0;
    bonusB = 0;
    xp = 0;
    quickWins = 0;
    classicWins = 0;
  }

  public void CalculateBonusB()
  {
    // Half of experience plus bonus A, truncated toward zero: xp 35 and bonusA 10 give 0.5 * 45 =
    // 22.5, stored as 22.
    bonusB = (int)(0.5 * (xp + bonusA));
  }

	public int GetTotalXP(){
    // With the numbers above, the total is 35 + 10 + 22 = 67.
    int xpTotal = xp + bonusA + bonusB;

		return xpTotal;
	}


	public void SaveXP(int idCompetition, string nameCompetition){
		// Win counts go to GameStats before the reward request, whatever the backend later
		// answers.
		GameStats.Instance.Add("quickWins",quickWins);
		GameStats.Instance.Add("classicWins",classicWins);
		// The host stat is added only when the room's owner variable equals this user's id and the
		// mode is the classic online one.
		if (this.gameObject.GetComponent<SFSController>().GetRoomVariable("owner")==Account.instance.userid && 
			this.gameObject.GetComponent<SFSController>().gameplayMode == "TrivialClassicOnline")
			GameStats.Instance.Add("anfitrion",1f);

		// Adds exactly one to wins per game, however many rounds were won.
		if (quickWins != 0 || classicWins != 0) {
			GameStats.Instance.Add ("wins", 1f);
		}

		StartGameManagerBehaviour.instance.PlayedOnceMore();
		// Rewards are requested for the endgame situation and displayed under the Rewards panel
		// found by path; the completion callback does nothing here.
		AddRewardsBySituation(RewardSituation.endgame,GameObject.Find("ForegroundPanel/Rewards"),idCompetition,nameCompetition,delegate(){
		});
		nReward = 0;
	}

	public void QuickWins()
	{
		quickWins++;
	}

	public void ClassicWins()
	{
		classicWins++;
	}

	private void AddReward(string sprite, int amount,GameObject parent)
	{
		// Creates one reward icon with the given amount and sprite, then parents it under the
		// table with identity rotation and unit scale, at local z -1.
		RewardBehaviour rb = RewardBehaviour.NewInstance (amount, string.Empty, sprite);
		rb.transform.parent = parent.transform;
		rb.transform.localPosition = new Vector3 (0, 0, -1);
		rb.transform.localRotation = Quaternion.identity;
		rb.transform.localScale = Vector3.one;

		// Flags the UITablePositioned on the parent to lay out its children again so the new icon
		// takes its slot.
		parent.GetComponent<UITablePositioned> ().repositionNow = true;
	}

	private void AddRewardsBySituation  (RewardSituation rewardSituation,GameObject rewardsRoot,int idCompetition,string nameCompetition, System.Action whenDone)
	{
		// The context is filled only for the endgame situation; any other situation sends an empty
		// dictionary.
		Dictionary<string,string> context = new Dictionary<string,string>();
    if (rewardSituation == RewardSituation.endgame)
    {
      context.Add("players_count",this.gameObject.GetComponent<SFSController>().GetPlayersInRoom().ToString());
      context.Add("player_position",this.gameObject.GetComponent<SFSController>().GetMyPosition().ToString());
      context.Add("game",modeGame);
      context.Add("difficulty",this.gameObject.GetComponent<SFSController>().GetRoomVariable("level"));
      context.Add("rights",gMenuPlaying.GetComponent<ResponsesManager>().rights.ToString());
      // The experience sent to the backend is xp plus bonus A and leaves out bonus B.
      context.Add("xp",(xp+bonusA).ToString());
    }

		// Both competition experience notifications use rankeable 1 and rank to the community.
		int rankeable = 1;
		int entityId = -1;
		string rankTo = Config.instance.COMMUNITY;
		// Object names are a fixed prefix plus the competition id, so id 7 gives names ending in
		// 7, such as RoundAlbeRixCompetition7 for the round counter.
		string competitionExp = "AlbeRixCompetition"+idCompetition.ToString();
		string competitionExpUser = "AlbeRixCompetitionUser"+idCompetition.ToString();
		string roundUsed = "RoundAlbeRixCompetition"+idCompetition.ToString();

		// playerRounds stays 0 when the user has no round object yet; maxRounds is -1 until read
		// from the competition.
		int playerRounds = 0;
		int maxRounds = -1;

		// If the player has no team or any lookup fails, rewards are requested without consuming a
		// round, as once the round cap is reached.
		if(idCompetition!=-1)
		{
			// The chain runs team lookup, round counter, in-progress competition, round
			// consumption and then rewards, each step starting from the previous callback.
			BackendMethods.TeamGetMyTeams(int.Parse(Account.instance.userid),delegate(bool respondMyTeams, BackendResponse dataResponseMyTeams) {
				if (respondMyTeams) {

					List<object> teams = (List<object>)dataResponseMyTeams.Response["teams"];
					if(teams.Count>=1)
					{
						// Only the first team in the list is used, and its id becomes the entity
						// credited with competition experience.
						Dictionary<string, object> team = teams[0] as Dictionary<string, object>;
						entityId = (int)team["id"];
						BackendMethods3.GetEntityObjects(Account.instance.useridInt,roundUsed,delegate(bool boolUser2Object, BackendResponse dataUserObjects2) {
						if (boolUser2Object)
						{
							List<object> objects2 = dataUserObjects2.Response["objects"] as List<object>;

							if(objects2.Count!=0)
							{
								Dictionary<string,object> result = objects2[0] as Dictionary<string,object>;
								// The amount on the round object is the number of rounds this user
								// has already spent.
								playerRounds = (int)result["amount"];

							}

							BackendMethods3.EventGetCompetitions(CompetitionSituation.inprogress, Config.instance.COMMUNITY, 1, 1, delegate(bool boolResponse, BackendResponse dataResponse) {
								// A competition that ended during the game is no longer in
								// progress, and counts as a failed lookup.
								if (boolResponse && (dataResponse.Response["competitions"] as List<object>).Count > 0) {
									
									List<object> competitionInProgress = dataResponse.Response["competitions"] as List<object>;
									Dictionary<string, object> competition = competitionInProgress[0] as Dictionary<string, object>;
									
									List<object> my_integers = competition["integers"] as List<object>;
									// The first integer of the first in-progress competition is
									// taken as the round cap.
									maxRounds = (int)my_integers[0];
									
									// Worked example: with a cap of 5 and 3 rounds spent, one
									// round is consumed and experience is credited; with 5 spent,
									// the fallback runs instead.
									if(maxRounds > playerRounds)
									{
										// Adds one to the user's round counter before any reward
										// is requested.
										BackendMethods3.NotifyObjectConsecution3(roundUsed,Config.instance.COMMUNITY,ConsecutionMotiveV3.got,Account.instance.useridInt,Config.instance.CONCRETE_GAME_NAME,1,rankeable,Config.instance.COMMUNITY,delegate(bool boolConsecution, BackendResponse dataConsecution) {
											if(boolConsecution)
											{
												
												// Same reward request as GetRewardsByRound, but the
												// loop below also credits experience rewards to the
												// competition.
												BackendMethods3.GetRewards(Config.instance.CONCRETE_GAME_NAME,rewardSituation,Account.instance.useridInt,ConsecutionMotiveV3.prize,Config.instance.BACKEND_ENGINE,Config.instance.COMMUNITY,Config.instance.COMMUNITY,context,delegate(bool ok, BackendResponse message) {
													
													if (ok) {
														List<object> rewards = (List<object>)message.Response["rewards"];
														// DealWithRewards returns the rewards to display;
														// the callback passed to it shows a skin-unlock
														// popup.
														List<RewardDealed> rewardsObtained = Account.instance.DealWithRewards (rewards, delegate () {
															MessagePopupPredefined.ShowTaskUnlockSkin ("Skin7_TriviaFun");
														});

														foreach (RewardDealed reward in rewardsObtained) {

															// Each reward's ProgId is looked up in the game
															// object catalogue to get its sprite, progid and
															// type.
															BackendGameObjectInfo goInfo = GameInfo.instance.GameObjects [reward.ProgId];

															AddReward (goInfo ["sprite"].ToString (), reward.Amount, rewardsRoot);

															string myProg = goInfo ["progid"] as string;
															string type = goInfo ["type"] as string;

															if (type.Equals ("sticker")) {
																														
																// Stickers raise the stickers stat by their amount,
																// and then the sticker's collection, parsed from its
																// info, is checked.
																GameStats.Instance.Add ("stickers", reward.Amount);
																string coll = ((Dictionary<string, object>)goInfo ["info"]) ["idCollection"] as string;
																int idCollection = int.Parse (coll);
																RewardsBehaviour.instance.CheckCollectionStickers(idCollection);

															} else if (myProg.Equals ("experience_TriviaFun") && idCompetition != -1 && entityId != -1 && playerRounds < maxRounds) {
														
																// Credits the reward amount to the team entity under
																// the competition experience object.
																BackendMethods3.NotifyObjectConsecution3(competitionExp,Config.instance.COMMUNITY,ConsecutionMotiveV3.got,entityId,Config.instance.CONCRETE_GAME_NAME,reward.Amount,rankeable,rankTo,delegate(bool boolConsecution2, BackendResponse dataConsecution2) {
																	
																}); 	//CONTABILIZAMOS PARA LA COMPETICION

																// Credits the same amount to the user under the
																// per-user competition experience object.
																BackendMethods3.NotifyObjectConsecution3(competitionExpUser,Config.instance.COMMUNITY,ConsecutionMotiveV3.got,Account.instance.useridInt,Config.instance.CONCRETE_GAME_NAME,reward.Amount,rankeable,rankTo,delegate(bool boolConsecution3, BackendResponse dataConsecution3) {
																	
																}); 	//Contabilizamos en el grupos exp/usuario actual las Experience  
															

															} 
														}
													}


													// whenDone runs after rewards are handled, and also
													// when the reward request fails.
													if(whenDone!=null)
														whenDone();
												});
											}else{
												// If the round could not be consumed, rewards are
												// still requested without competition credit.
												GetRewardsByRound(rewardSituation,context,rewardsRoot,whenDone);
											}
										});
									
									}else{

										// Reached when the rounds spent have reached or passed the
										// cap.
										GetRewardsByRound(rewardSituation,context,rewardsRoot,whenDone);
										
									}
								}else{
									GetRewardsByRound(rewardSituation,context,rewardsRoot,whenDone);
								}
							});
						}else{
							GetRewardsByRound(rewardSituation,context,rewardsRoot,whenDone);
						}
						});

					}else{
						GetRewardsByRound(rewardSituation,context,rewardsRoot,whenDone);
					}// tenemos equipo
				}else{
					GetRewardsByRound(rewardSituation,context,rewardsRoot,whenDone);
				}

			});

		}else{
			GetRewardsByRound(rewardSituation,context,rewardsRoot,whenDone);
			
		}
	}

	/// <summary>
	/// Requests rewards with the same context and shows them, handling stickers as above, but
	/// consumes no round and credits no competition experience.
	/// </summary>
	private void GetRewardsByRound(RewardSituation rewardSituation,Dictionary<string,string> context,GameObject rewardsRoot,System.Action whenDone)
	{
		BackendMethods3.GetRewards(Config.instance.CONCRETE_GAME_NAME,rewardSituation,Account.instance.useridInt,ConsecutionMotiveV3.prize,Config.instance.BACKEND_ENGINE,Config.instance.COMMUNITY,Config.instance.COMMUNITY,context,delegate(bool ok, BackendResponse message) {
			if (ok) {
				List<object> rewards = (List<object>)message.Response["rewards"];
				List<RewardDealed> rewardsObtained = Account.instance.DealWithRewards (rewards,delegate()
				{
					MessagePopupPredefined.ShowTaskUnlockSkin("Skin7_TriviaFun");
				});

				foreach (RewardDealed reward in rewardsObtained) {
					BackendGameObjectInfo goInfo = GameInfo.instance.GameObjects[reward.ProgId];

					AddReward(goInfo["sprite"].ToString(),reward.Amount,rewardsRoot);

	                //STICKERS
	                string myProg = goInfo["progid"] as string;
	                string type = goInfo["type"] as string;
	                
	                if (type.Equals("sticker"))
	                {
	                  GameStats.Instance.Add("stickers", reward.Amount);
	                  string coll = ((Dictionary<string, object>)goInfo["info"])["idCollection"] as string;
	                  int idCollection = int.Parse(coll);
	                  RewardsBehaviour.instance.CheckCollectionStickers(idCollection);
	                }
				}
			}
			// Called whether or not the request succeeded, so callers are not left waiting.
			if(whenDone!=null)
				whenDone();
		});
	}
}
