/*
 * Counts frame time and, once per period of PERIOD_SECONDS_TIC seconds, passes the total seconds
 * since Awake to any OnChatCronoTic subscribers; ToStringMessage turns a seconds count into
 * localized "time ago" text. Update adds Time.deltaTime to two counters, and only the period
 * counter is reduced after each tic. ToStringMessage picks one of four message keys by comparing
 * the seconds to the minute, hour and day thresholds. It passes the minute, hour and day
 * remainders to Localize, with a singular or plural tag for each.
 */
using UnityEngine;
using CyteTec.Localization;

public class ChatCronoBehaviour : MonoBehaviour {

	public delegate void onChatCronoTic(ChatCronoBehaviour sender, float seconds);

	private const int SECONDS_PER_DAY = 86400;
	private const int SECONDS_PER_HOUR = 3600;
	private const int SECONDS_PER_MINUTE = 60;

	private const float PERIOD_SECONDS_TIC=60.0f;

	/// <summary>
	/// Event triggered each tic period
	/// </summary>
	public onChatCronoTic OnChatCronoTic;

	/// <summary>
	/// Accumulates Delta timer
	/// </summary>
	public float secondsAccumulated = 0.0f;

	/// <summary>
	/// All time accumulated
	/// </summary>
	public float secondsTotal=0.0f;

	/// <summary>
	/// Thresholds
	/// </summary>
	private static readonly float[] THRESHOLDS = {PERIOD_SECONDS_TIC, 
		SECONDS_PER_HOUR ,
		SECONDS_PER_DAY };
	
	/// <summary>
	/// Messages
	/// </summary>
	private static readonly string[] MESSAGES ={"less_than_one_min","less_than_one_hour",
		"less_than_one_day","more_than_one_day" };


	void Awake () {
		secondsAccumulated = 0.0f;
		secondsTotal = 0.0f;
	}
	
	// Update is called once per frame
	void Update () {
		
		secondsAccumulated += Time.deltaTime;
		secondsTotal += Time.deltaTime;
		
		// The comparison is strict, so the tic fires only once the counter passes 60. Subtracting
		// the period keeps the leftover, so 60.02 leaves 0.02. At most one tic fires per frame.
		if( PERIOD_SECONDS_TIC < secondsAccumulated){
			secondsAccumulated -= PERIOD_SECONDS_TIC;
			if(null!=OnChatCronoTic){
				OnChatCronoTic(this, secondsTotal);
			}
		}
	}

	/// <summary>
	/// To the string message.
	/// </summary>
	/// <returns>The string message.</returns>
	/// <param name="seconds">Seconds.</param>
	public string ToStringMessage(float seconds){

		
		
		int threshold = 0;
		// Ends with threshold equal to the number of thresholds strictly below seconds: 90 gives
		// 1, exactly 60 gives 0, and more than 86400 gives 3. MESSAGES therefore holds one more
		// entry than THRESHOLDS.
		for (; THRESHOLDS.Length > threshold && THRESHOLDS[threshold]<seconds ; ++threshold) {
		}
		
		// These are remainders, not totals: 90061 seconds gives 1 day, 1 hour and 1 minute.
		int s = (int)seconds;
		int days = s / SECONDS_PER_DAY;
		s %= SECONDS_PER_DAY;
		int hours = s / SECONDS_PER_HOUR;
		s %= SECONDS_PER_HOUR;
		int mins = s / SECONDS_PER_MINUTE;
		
		string msg = MESSAGES[threshold];
		// Only a count of exactly 1 takes ms; any other count, 0 included, takes mp.
		GenderNumber mGender = mins==1?GenderNumber.ms:GenderNumber.mp;
		GenderNumber hGender = hours==1?GenderNumber.ms:GenderNumber.mp;
		GenderNumber dGender = days==1?GenderNumber.ms:GenderNumber.mp;
		
		return CyteTec.Localization.Localization.Localize(msg,mins,hours,days,
		                                                  mGender.ToString(),
		                                                  hGender.ToString(),
		                                                  dGender.ToString());
	}
	

}
