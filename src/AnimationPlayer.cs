using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// [+] Plays multiple animations at the same time.
/// [+] Once the animations ends the players fires an event.
/// [+] Once all animations finish it fires a new event and destroys the gameObject.
/// </summary>
public class AnimationPlayer : MonoBehaviour {
	
	// List of animations this player will manage.
	HashSet <Animation> Clips;
	
	public bool IsPlaying {get; private set;}
	
	public delegate void OnClipStarts (AnimationPlayer animation);
	public delegate void OnClipEnds (AnimationPlayer animation);
	public delegate void OnLoopEnds (AnimationPlayer animation);
	
	public delegate void OnAnimationEnded();
	public static event OnAnimationEnded onAnimationEnded;
	
	public OnClipStarts onClipStarts;
	public OnClipEnds onClipEnds;
	public OnLoopEnds onLoopEnds;
	
	// SINGLETON PATTERN
	private static AnimationPlayer instance;
	public static AnimationPlayer Instance {
		get {
			// A destroyed player is replaced, because players destroy their own object when their
			// loop ends.
			if (instance == null || instance.destroyed) {
				instance = NewInstance();
			}
			return instance;
		}
	}
	public static AnimationPlayer NewInstance() {
		GameObject obj = new GameObject();
		obj.AddComponent<AnimationPlayer>();
		obj.name = "AnimationPlayerHolder";
		return obj.GetComponent<AnimationPlayer>();
	}
	
	int repetitions;
	bool destroyOnLoopEnds;
	bool destroyed;
	
	void Awake() {
		Clips = new HashSet <Animation>();
		destroyOnLoopEnds = true;
		destroyed = false;
		IsPlaying = false;
	}
	
	/// <summary>
	/// Init the specified clip and destroyOnLoopEnds.
	/// </summary>
	/// <param name="clip">Animation you want to play.</param>
	/// <param name="destroyOnLoopEnds">If set to <c>true</c> destroy on loop ends. 
	/// Setting it to false you should take care of destroying the object.</param>
	public void Init (Animation clip, bool destroyOnLoopEnds = true) {
		// Wraps the single clip in an array so both overloads share one path.
		Init(new Animation[1]{clip}, destroyOnLoopEnds);
	}
	
	/// <summary>
	/// Init the specified clips and destroyOnLoopEnds.
	/// </summary>
	/// <param name="clips">List of Animations you want to play simultaneously.</param>
	/// <param name="destroyOnLoopEnds">If set to <c>true</c> destroy on loop ends.
	/// Setting it to false you should take care of destroying the object.</param>
	public void Init (IEnumerable<Animation> clips, bool destroyOnLoopEnds = true) {
		Clips.Clear();
		if(null != clips) {
			foreach(Animation clip in clips) {
				Clips.Add(clip);
			}
		}
		this.destroyOnLoopEnds = destroyOnLoopEnds;
	}
	
	public void PlayOnce() {
		Play(1);
	}
	
	/// <summary>
	/// Play the specified times.
	/// </summary>
	/// <param name="times">The number of times the loop will repeat.
	/// Zero won't play any clip. Set it to -1 to repeat forever.</param>
	public void Play (int times = 1) {
		StartCoroutine(Loop(times));
	}
	
	/// <summary>
	/// Loop the specified times.
	/// </summary>
	/// <param name="times">The number of times the loop will repeat.
	/// Zero won't play any clip. Set it to -1 to repeat forever.</param>
	public IEnumerator Loop (int times = 1) {
		
		if(null == gameObject) {
			Logging.LogWarning("AnimationPlayer destroyed.");
			yield break;
		}
		if(0 == Clips.Count) {
			Logging.LogWarning("Trying to play a null clip", null);
			yield break;
		}
		
		this.repetitions = times;
		
		while(0 != repetitions) {
			
			if(null != onClipStarts) {
				onClipStarts(this);
			}
			
			// We'll wait for the longest animation.
			float maxLengh = 0;
			
			foreach (Animation clip in Clips) {
				
				clip.gameObject.SetActive (true);
				clip.Play();
				
				// Each pass waits for the longest clip, so shorter clips finish early and sit idle
				// until then.
				if(clip.clip.length > maxLengh) {
					maxLengh = clip.clip.length;
				}
				
			}
			
			IsPlaying = true;
			
			yield return new WaitForSeconds (maxLengh);
			
			if(null != onClipEnds) {
				onClipEnds(this);
			}
			
			IsPlaying = false;
			
			// Negative repetitions repeat forever, so they are not decremented.
			if(0 < repetitions) {
				repetitions--;
			}
		}
		
		if(null != onLoopEnds) {
			onLoopEnds(this);
		}
		
		if(destroyOnLoopEnds) {
			destroyed = true;
			Destroy(this.gameObject);
		}

		// This static event fires for every player that finishes, after the object has been
		// scheduled for destruction.
		if (null != onAnimationEnded) {
			onAnimationEnded();
		}
	}
	
	/// <summary>
	/// Stops the loop at next iteration end.
	/// </summary>
	public void StopLoop () {
		// The current pass still waits out its full length, and then onLoopEnds fires.
		repetitions = 0;
	}
}
