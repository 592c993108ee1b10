/*
 * Hosts a TaskActionAutoLoop on a new GameObject, calling its DoWork again after each returned
 * delay until DoLoop turns false, then destroying the object.
 */
using UnityEngine;
using CyteTec.Concurrent;

public class UTaskActionAutoLoop : MonoBehaviour {
	
	public TaskActionAutoLoop autoLoop {get; private set;}
	
	private bool instantiated;

	public static UTaskActionAutoLoop NewInsance(TaskActionAutoLoop autoLoop) {
		GameObject obj = new GameObject();
		obj.AddComponent<UTaskActionAutoLoop>();
		obj.name = "TaskActionAutoLoopInstance";
		
		UTaskActionAutoLoop taskActionAutoLoop = obj.GetComponent<UTaskActionAutoLoop>();
		// Assigned after AddComponent, where Awake has already run; Start runs later, so Loop sees
		// it.
		taskActionAutoLoop.autoLoop = autoLoop;
		taskActionAutoLoop.instantiated = true;
		
		return taskActionAutoLoop;
	}

	void Awake () {
		instantiated = false;
	}

	void Start () {
		Loop();
	}
	
	void Loop() {
		if(autoLoop.DoLoop) {
			long timeout = autoLoop.DoWork(false);
			// A delay of 1500 ms waits 1.5 seconds; a negative one stops scheduling.
			if(0 <= timeout) {
				StartCoroutine(
					Coroutines.WaitAndRetry(timeout / 1000.0f, delegate() {
						Loop();
					})
				);
			}
		} else {
			Destroy(gameObject);
		}
	}
}
