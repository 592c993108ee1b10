/*
 * Drives a TaskActionLoop for a subclass's action from Update. It finds its UTaskQueue by id on
 * the owner's GameObject in Awake and builds the loop in Start. The repetitions and period fields
 * are copied into the loop before each run, and doNow forces an immediate run.
 */
using System;
using UnityEngine;
using CyteTec.Concurrent;

public abstract class UTaskActionLoop : MonoBehaviour {
	
	public int period = 1000;
	public Component taskQueueOwner;
	public string taskQueueId;
	
	public int repetitions;
	public float nextWorkInSeconds;
	
	public bool isOn = true;
	public bool doNow;
	
	protected UTaskQueue  taskQueue;
	
	private TaskActionLoop actionLoop;
	
	protected abstract void Init();
	protected abstract TaskAction GetAction();

	void Awake () {
		this.Init();
		
		if(null == taskQueueOwner) {
			// Without an owner, the first component of this GameObject is used, so queues on this
			// same object are searched.
			taskQueueOwner = GetComponent<Component>();
		}
		
		actionLoop = null;
		taskQueue = null;
		foreach(UTaskQueue queue in taskQueueOwner.GetComponents<UTaskQueue>()) {
			if(this.taskQueueId == queue.GetId()) {
				taskQueue = queue;
				break;
			}
		}
	}
	
	void Start () {
		this.InitOnStart();
		if(null != taskQueue) {
			// Built in Start so the queue component's Awake has already created its TaskQueue.
			actionLoop = new TaskActionLoop(taskQueue.taskQueue, GetAction(), repetitions, period, GetEventHandler());
		}
	}
	
	protected virtual void InitOnStart() {
	}
	protected virtual EventHandler<TaskQueueEventArgs> GetEventHandler() {
		return null;
	}
	
	void Update () {
		if(this.doNow) {
			this.nextWorkInSeconds = 0;
			this.isOn = true;
			this.doNow = false;
		}
		// Without a matching queue there is no action loop, and nothing to run.
		if(this.isOn && null != this.actionLoop){
			if(this.nextWorkInSeconds <= 0){
				
				this.actionLoop.repetitions = this.repetitions;
				this.actionLoop.periodMilliseconds = this.period;
				
				long timeInMillis = actionLoop.DoWork(true);
				
				// A negative result switches the loop off. Otherwise a result of 500 ms becomes
				// 0.5 seconds, counted down by frame time.
				this.isOn = 0 <= timeInMillis;
				if(this.isOn) {
					nextWorkInSeconds = timeInMillis / 1000.0f;
				}
			} else {
				this.nextWorkInSeconds -= Time.deltaTime;
			}
		}
	}
	
	void Loop() {
		
		this.actionLoop.repetitions = this.repetitions;
		this.actionLoop.periodMilliseconds = this.period;
		
		long timeout = actionLoop.DoWork(false);
		if(0 <= timeout) {
			StartCoroutine(
				Coroutines.WaitAndRetry(timeout / 1000.0f, delegate() {
					Loop();
				})
			);
		}
	}
	
}
