/*
 * Wraps a TaskQueue, created in Awake and started or not per StartsON, with an Id that other
 * components match.
 */
using UnityEngine;
using CyteTec.Concurrent;

public class UTaskQueue : MonoBehaviour, Identificable {
	
	public TaskQueue taskQueue {get;private set;}
	
	public string Id;
	public bool StartsON = true;
	
	void Awake () {
		this.taskQueue = new TaskQueue(StartsON);
	}
	
    public string GetId() { return this.Id; }
    
    
}
