/*
 * Drives a progress bar and a remaining-time label for a competition. Init stores the start and
 * end dates and starts a coroutine if the object is active; OnEnable restarts it after
 * deactivation. Each minute the coroutine counts down to the start while that is in the future,
 * and to the end after it. The fill is the part of the whole window already passed by that
 * countdown.
 */
using UnityEngine;
using System;
using System.Collections;
using CyteTec.Localization;

public class CompetitionProgressBarBehaviour : MonoBehaviour
{
	UISprite fillProgress;
	UILabel timeRemaining;

	DateTime initTime;
	DateTime endTime;
	/// <summary>
	/// Always the full window from start to end in seconds, whichever date is counted down to.
	/// </summary>
	double totalTimeCompetition;

	void Awake()
	{
		fillProgress = transform.FindChild("Progressbar/Progress").GetComponent<UISprite>();
		timeRemaining = transform.FindChild("DescriptionCompetition").GetComponent<UILabel>();
	}

	void OnEnable()
	{
		// Deactivation stops the coroutine; once Init has given the dates, it starts again here.
		if (endTime != DateTime.MinValue)
		{
			StartCoroutine(UpdateProgress());
		}
	}

	public void Init(DateTime setInitTime, DateTime setEndTime){
		initTime = setInitTime;
		endTime = setEndTime;

		if(initTime > DateTime.Now){
			TimeSpan spanTime = initTime.Subtract(DateTime.Now);
			double dTimeRemaining = spanTime.TotalSeconds;
			
			TimeSpan spanTotalTime = endTime.Subtract(initTime);
			totalTimeCompetition =  spanTotalTime.TotalSeconds;

			// Coroutines cannot start on an inactive object; while hidden, OnEnable starts it
			// later.
			if(gameObject.activeInHierarchy){
				StartCoroutine(UpdateProgress());
			}
		}else{
			TimeSpan spanTime = endTime.Subtract(DateTime.Now);
			double dTimeRemaining = spanTime.TotalSeconds;
			
			TimeSpan spanTotalTime = endTime.Subtract(initTime);
			totalTimeCompetition =  spanTotalTime.TotalSeconds;
			
			if(gameObject.activeInHierarchy){
				StartCoroutine(UpdateProgress());
			}
		}

	}

	private IEnumerator UpdateProgress(){		
		while(true)
		{
			TimeSpan spanTime;
			double dTimeRemaining;
			// Before the start, the countdown runs to the start date, measured against the same
			// full window.
			if(initTime > DateTime.Now){
				spanTime = initTime.Subtract(DateTime.Now);
				dTimeRemaining = spanTime.TotalSeconds;
				
				TimeSpan spanTotalTime = endTime.Subtract(initTime);
				totalTimeCompetition =  spanTotalTime.TotalSeconds;
			}else{
				spanTime = endTime.Subtract(DateTime.Now);
				dTimeRemaining = spanTime.TotalSeconds;
				
				TimeSpan spanTotalTime = endTime.Subtract(initTime);
				totalTimeCompetition =  spanTotalTime.TotalSeconds;
			}

			// A 10-day window with 4 days left gives (10-4)/10 = 0.6.
			float progress = (float)((totalTimeCompetition - dTimeRemaining ) / totalTimeCompetition);
			fillProgress.fillAmount = progress;
			
			// 1 day, 2 hours and 5 minutes left reads "01 D : 02 H : 05 M".
			timeRemaining.text = spanTime.Days.ToString("00") + " D : " + spanTime.Hours.ToString("00") + " H : " + spanTime.Minutes.ToString("00") + " M";
						
			// Refreshes once a minute, the label's smallest unit.
			yield return new WaitForSeconds(60f);
		}
	}
}
