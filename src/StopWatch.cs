/*
 * Counts down whole seconds from Update while running, raising onSecondPassed on every change and
 * onCountDown when zero is reached, then stopping.
 */
using UnityEngine;

public class StopWatch : MonoBehaviour {
	
	public delegate void OnSecondPassed (StopWatch stopWatch);
	
	public OnSecondPassed onSecondPassed;
	public OnSecondPassed onCountDown;
	
	// Variables.
	private int seconds;
	public int Seconds { 
		get {
			return seconds;
		}
		set {
			// Clamped at zero, so a start of null or 0 fires onCountDown immediately and never
			// runs.
			seconds = Mathf.Max(0, value);
			if(null != onSecondPassed){
				onSecondPassed(this);
			}
			if(seconds == 0 && null != onCountDown) {
				onCountDown(this);
			}
		}
	}
	
	private bool running;
	public bool IsRunning {
		get {
			return running;
		}
	}
	
	// Use this for initialization
	void Awake () {
		running = false;
	}
	
	// Update is called once per frame
	void Update () {
		if(running){
			oneSecond -= Time.deltaTime;
			if(oneSecond < 0) {
				DecrementSecond();
				// Reset to a full second, so the frame time past zero is dropped and ticks run
				// slightly long.
				oneSecond = 1;
			}
		}
	}
	
	float oneSecond;
	public void StartCoundown(int? seconds = null) {
		this.Seconds = seconds.HasValue ? seconds.Value : 0;
		this.running = 0 < this.Seconds;
		this.oneSecond = 1;
	}
	
	public void Stop() {
		this.running = false;
	}
	
	public void Resume() {
		this.running = true;
	}
	
	private void DecrementSecond() {
		Seconds--;
		if(Seconds <= 0) {
			Stop();
		}
	}
}
