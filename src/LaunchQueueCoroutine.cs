/*
 * Runs a LaunchQueue's DoWork on each tick of the LoopCoroutine timer; the queue is created in
 * Awake.
 */
using UnityEngine;

public class LaunchQueueCoroutine : LoopCoroutine {

	public LaunchQueue launchQueue {get; private set;}

	protected override void Init() {
		this.launchQueue = new LaunchQueue();
	}
	
	protected override void DoWork() {
		this.launchQueue.DoWork();
	}
	
}
