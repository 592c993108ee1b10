/*
 * Drives one reel that scrolls its local y position downward, wrapping after SlotItemsCount items
 * of SlotItemsHeight each, and raises the static onFinish event once it settles on an item.
 * StartRolling sets the timers and speed. Update then moves the reel each frame through Roll and
 * walks the states from rolling through randomStopping and stopASAP to stopping. In the stopping
 * state SlowDown brakes until Roll finds an item boundary and returns stopped. GetItemSelected
 * reads the chosen item from the final position.
 */
using System;
using UnityEngine;
using NvUtil;

public class Slot : MonoBehaviour
{
	public int SlotItemsCount;
	public int SlotItemsHeight;
	
	public SoundConfig audioRolling = new SoundConfig();
	public SoundConfig audioStopping = new SoundConfig();
	
	/// <summary>
	/// Seconds at full speed before the random extra delay starts; zero or less keeps the reel
	/// spinning until StartRandomStopping is called on it.
	/// </summary>
	public float ConfigRollingTime = 2f; // seconds
	public float RandomStoppingRange = 2f; // seconds
	/// <summary>
	/// Braking time; a negative value takes the stopping clip's length when there is one, otherwise
	/// it becomes 0.
	/// </summary>
	public float ConfigStoppingTime = 1f; // seconds
	/// <summary>
	/// Units of local y per second; at or below SPEED_MIN (100) SlowDown does not brake at all.
	/// </summary>
	public float ConfigSpeed = 3f;

	private enum State
	{
		rolling
		, randomStopping
		, stopASAP
		, stopping
		, stopped
	}
	private State state;
	private float speed;
	private float downSpeed;
	private const float SPEED_MIN = 100;
	private float rollingTime;
	private float stoppingTime;
	private float accumulatedTime;
	private float accumulatedAudioTime;
	private AudioSource audioPlaying;
	private float distanceToDetention;

	public static event EventHandler<EventArgs> onFinish;

	// Use this for initialization
	void Awake()
	{
		state = State.stopped;
	}

	// Update is called once per frame
	void Update ()
	{
		if(state != State.stopped)
		{
			state = Roll();
			if(state == State.stopping)
			{
				state = SlowDown();
			}
			else if (rollingTime > 0)
			{
				// Time is counted only while a timed stop is pending, so a reel with no rolling
				// time never leaves rolling here.
				accumulatedTime += Time.deltaTime;
				if ((state == State.rolling) &&  (rollingTime < accumulatedTime))
				{
					StartRandomStopping();
				}
				if ((state == State.randomStopping) &&  (rollingTime < accumulatedTime))
				{
					state = State.stopASAP;
				}
				if (state == State.stopASAP)
				{
					StartStopping();
				}
			}
			
			if((state == State.stopped) && (onFinish != null))
			{
				onFinish(this, EventArgs.Empty);
			}
		}
	}
	
	public int GetItemSelected()
	{
		int addCount;
		// After Roll's wrap y lies in [0, SlotItemsCount * SlotItemsHeight), and the first
		// multiple of the height no farther from y than y's offset into its item is that item's
		// lower edge: with height 100 and y 250 the offset is 50 and the loop stops at 2.
		for (addCount = 0; addCount <= SlotItemsCount; addCount++)
		{
			if (Math.Abs(transform.localPosition.y - (addCount * SlotItemsHeight)) <= Mathf.Abs(transform.localPosition.y % SlotItemsHeight))
			{
				break;
			}
		}
		
		// The modulo folds an index equal to SlotItemsCount back to 0.
		return addCount % SlotItemsCount;
	}
	
	public void StartRolling()
	{
		accumulatedTime = 0f;
		// Starts at the maximum so the first Roll plays the rolling clip at once.
		accumulatedAudioTime = float.MaxValue;
		rollingTime = ConfigRollingTime;
		speed = ConfigSpeed;
		stoppingTime = ((ConfigStoppingTime < 0) && (audioStopping.clip != null)) ? audioStopping.clip.length : ConfigStoppingTime;
		if(stoppingTime < 0)
		{
			stoppingTime = 0;
		}
		distanceToDetention = 0.5f * speed * stoppingTime;
		state = State.rolling;
	}
	
	public void StartRandomStopping()
	{
		if(RandomStoppingRange > 0)
		{
			state = State.randomStopping;
			// The stop is pushed back by a random 0 to RandomStoppingRange seconds; Update moves
			// to stopASAP once accumulatedTime passes the new total.
			rollingTime += UnityEngine.Random.Range(0, RandomStoppingRange);
		}
		else
		{
			StartStopping();
		}
	}
	void StartStopping()
	{
		Logging.Log(string.Format("{0}.{1}.StartStoppin: y = {2}", GetType().ToString(), name, transform.localPosition.y));
		if (audioStopping != null)
		{
			audioPlaying = AudioManager.instance.PlaySound(audioStopping.clip, audioStopping.volume, audioStopping.pitch, false);
		}
		state = State.stopping;
		// With zero stopping time downSpeed is 0, so SlowDown leaves the speed as it is; the reel
		// drops to the minimum speed at once instead, and stops on the next item.
		downSpeed = (stoppingTime > 0) ? (speed / stoppingTime) : 0;
		if(stoppingTime <= 0)
		{
			speed = Mathf.Min(speed, SPEED_MIN);
		}
	}
	
	State Roll()
	{
		State _state = state;
		if (audioRolling.clip != null)
		{
			// Replays the rolling clip each time its length has elapsed, so the sound repeats
			// while the reel moves.
			if (accumulatedAudioTime >= audioRolling.clip.length)
			{
				accumulatedAudioTime = 0;
				audioPlaying = AudioManager.instance.PlaySound(audioRolling.clip, audioRolling.volume, audioRolling.pitch, false);
			}
			else
			{
				accumulatedAudioTime += Time.deltaTime;
			}
		}
		transform.localPosition += new Vector3(0, -speed * Time.deltaTime, 0);
		if (transform.localPosition.y < 0)
		{
			// Adds one full reel height so y returns to the non-negative range that
			// GetItemSelected expects.
			transform.localPosition += new Vector3(0, SlotItemsCount * SlotItemsHeight, 0);
		}
		float posInItem = transform.localPosition.y % SlotItemsHeight;
		// Stops only once stopping, when a frame lands within 5 units past an item boundary, or
		// within this frame's step when that is longer, so a slow frame cannot step over it.
		if((state == State.stopping) && (speed <= SPEED_MIN) && posInItem >= 0 && posInItem < Mathf.Max(5f, speed * Time.deltaTime))
		{
			_state = State.stopped;
		}
		
		return _state;
	}
	
	State SlowDown()
	{
		if((speed > SPEED_MIN) && (downSpeed > 0))
		{
			// Linear braking: with speed 1000 and stoppingTime 1, downSpeed is 1000 per second, so
			// the speed reaches the 100 floor after 0.9 s.
			speed -= downSpeed * Time.deltaTime;
			if(speed < SPEED_MIN)
			{
				speed = SPEED_MIN;
			}
		}
		return state;
	}

}
