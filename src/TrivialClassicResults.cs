/*
 * Slides a results panel into view and back out with an NGUI tween, playing open and close sounds,
 * and fills up to four player score rows. ShowResults starts a move and a three-second countdown,
 * but only when the waiting screen is inactive. When the countdown ends, Update makes the opposite
 * move, so an opened panel closes by itself.
 */
using UnityEngine;

public class TrivialClassicResults : MonoBehaviour {
	
	/// <summary>
	/// −1 means the next AnimationPanel opens the panel; each call flips the sign.
	/// </summary>
	private int dir = -1;
	public float height = 130f;
	private float initAnimation;
	private float tStart;
	private float actualTime;
	private bool countDown;
	GameObject waitingScreen;
	
	GamePlayAudio audiosGameplay;
	
	void Awake() {
		audiosGameplay=GameObject.Find("MenuPlayingScreen").GetComponent<GamePlayAudio>();
		waitingScreen = GameObject.Find("MenuWaitingScreen");
		// The resting y, used as the target when the panel closes.
		initAnimation = gameObject.transform.localPosition.y;
		// Clears rows scorePlayer1 through scorePlayer4, skipping any that are not found.
		for(int i=1;i<5;i++){
			GameObject playerScore=GameObject.Find("scorePlayer"+i);
			if(playerScore!=null){
				playerScore.transform.FindChild("pos").GetComponent<UILabel>().text=string.Empty;
				playerScore.transform.FindChild("nickName").GetComponent<UILabel>().text=string.Empty;
				playerScore.transform.FindChild("suceeds").GetComponent<UILabel>().text=string.Empty;
				playerScore.transform.FindChild("fails").GetComponent<UILabel>().text=string.Empty;
			}
		}
	}
	
	public void ShowResults() {
		if(!waitingScreen.activeSelf) {
			AnimationPanel();
			tStart = Time.time;
			// Toggled rather than set: a second call within three seconds closes the panel and
			// cancels the pending close.
			countDown = !countDown;
		}
	}
	
	void Update() {
		actualTime = Time.time;
		// Called at t = 10, the panel moves back on the first frame with Time.time ≥ 13.
		if (countDown && actualTime >= tStart + 3) {
			AnimationPanel();
			countDown = false;
		}
	}
	
	public void AnimationPanel() {
		Vector3 v;
		v = gameObject.transform.localPosition;
		if (dir < 0) {
			NGUITools.PlaySound(audiosGameplay.clipScoreOpen	);	
			// With the default height of 130, the panel slides to local y = −130.
			v.y = -height;
		}else {
			v.y = initAnimation;
			NGUITools.PlaySound(audiosGameplay.clipScoreClose);	
		}
		
		UITweener.Method animMethod = UITweener.Method.EaseInOut;
		// Begin returns the tweener, so the 0.8 s move uses EaseInOut.
		TweenPosition.Begin (gameObject, 0.8f, v).method = animMethod;
		dir = -dir;
	}
	
	public void SetPlayer (int pos, string name, int suceed, int fails) {
		
		// Searches only this panel's direct children; pos picks the row and is also shown as the
		// position text, and rows that are not found are ignored.
		Transform playerScoreTransform=transform.Find("scorePlayer"+pos);
		GameObject playerScore=playerScoreTransform!=null ? playerScoreTransform.gameObject : null;
		if(playerScore!=null){
			playerScore.transform.FindChild("pos").GetComponent<UILabel>().text=pos.ToString();
			playerScore.transform.FindChild("nickName").GetComponent<UILabel>().text=name;
			playerScore.transform.FindChild("suceeds").GetComponent<UILabel>().text=suceed.ToString();
			playerScore.transform.FindChild("fails").GetComponent<UILabel>().text=fails.ToString();
		}
	}
}
