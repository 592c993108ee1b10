/*
 * Lobby view that shows room users against the minimum and, once the minimum is reached, counts
 * down from 20 seconds. On start it flags the shared client as ready to play.
 */
using UnityEngine;

public class RoomMenuBehaviour : MonoBehaviour {

	private UILabel __players;

	private SFS sfsClient;

	private UILabel __timer;

	private float time;


	private const int TIME_COUNTDOWN = 20; 

	public UILabel players {
		get { 
			if (__players == null) {
				__players = transform.FindChild ("Players").GetComponent<UILabel>();
			}
			return __players;
		}
	}

	public UILabel timer {
		get { 
			if (__timer == null) {
				__timer = transform.FindChild ("Timer").GetComponent<UILabel>();
			}
			return __timer;
		}
	}
	
	void Start () {
		sfsClient = PerpetuousObjectBehaviour.Instance.GetComponent<SFS>();
		sfsClient.readyToPlay = true;
		time = Time.time;
	}
	
	void Update () {
		players.text = sfsClient.room.UserCount + "/" + sfsClient.minPlayers;

		// time tracks the clock while the room is below the minimum, so the countdown restarts
		// whenever players drop. For example, 7.5 s after reaching the minimum it shows 13.
		if (sfsClient.room.UserCount >= sfsClient.minPlayers) {
			float now = Time.time;
			timer.text = (TIME_COUNTDOWN - Mathf.FloorToInt(now-time)).ToString();
		} 
		else {
			time = Time.time;
		}

	}
}
