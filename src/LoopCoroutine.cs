/*
 * Calls a subclass's DoWork each time more than Seconds of frame time has passed while on; Init
 * runs in Awake.
 */
using UnityEngine;

public abstract class LoopCoroutine : MonoBehaviour {
	
	public string id;
	public float Seconds = 1;
	public bool StartOn = true;
	
	private bool isOn;
	public bool IsOn { 
		get { return isOn; }
		set {
			isOn = value;
			// Starting the count at Seconds makes the first enabled frame run DoWork at once.
			this.accumulatedDiff = Seconds;
		}
	}
	
	float accumulatedDiff;
	
	void Awake () {
		Init ();
	}
	
	void Start () {
		IsOn = StartOn;
	}

	void Update () {
		if (IsOn){
			accumulatedDiff += Time.deltaTime;
			if(accumulatedDiff > Seconds) {
				accumulatedDiff = 0;
				DoWork();
			}
		}
	}
	
	protected abstract void DoWork();
	protected abstract void Init();
}
