/*
 * Decides whether to show an interstitial ad before running a follow-up task. ShowNewInterstitial
 * skips the ad for VIP accounts or when a random roll fails, but runs onHide in every case. Awake
 * registers the most recently awakened instance as Instance and finds the AdInterstitial component
 * on the child named Interstitial.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CyteTec.Concurrent;

public class MenuRootAdBehaviour : MonoBehaviour {
	private static Dictionary<string, string> GAME_TO_IMAGE = new Dictionary<string, string>
    {
        { "BingoFun", "bingo_interstitial_1_320x480.png" },
        { "DominoFun", "domino_interstitial_1_320x480.png" },
        { "RuletaFun", "ruleta_interstitial_1_320x480.png" },
        { "TriviaFun", "trivial_interstitial_1_320x480.png" },
    };

    private static List<string> GAMES = new List<string>(GAME_TO_IMAGE.Keys);
    private static int GAMES_COUNT = GAMES.Count;

    public static MenuRootAdBehaviour Instance { get; private set; }

	private AdInterstitial interstitial;
	
	private void Awake ()
	{
		Instance = this;
		
		interstitial = transform.FindChild( "Interstitial" ).GetComponent< AdInterstitial >();
	}
		
	private void Start ()
	{
		
	}

	private void OnDestroy()
	{
		
	}
	
	/// <summary>
	/// The percentage is a fraction from 0 to 1, not 0 to 100: 0.3 shows the ad about 30% of the
	/// time, and 1.0 shows it nearly always.
	/// </summary>
	private bool RandomPercentage( float percentage )
	{
		return UnityEngine.Random.value < percentage;	
	}
	
	public void ShowNewInterstitial( TaskAction onHide, float percentage = 1.0f )
	{
		// The ad SDK takes no hide callback, so onHide runs once the ad has been asked for.
		if( !Account.instance.IsVIP && RandomPercentage( percentage ) )
		{
            TrackingAllaTixBehaviour.instance.ShowInterstial();
			DoTaskWork( onHide );
		} else {
			DoTaskWork( onHide );
		}   
	}
	
	private void DoTaskWork( TaskAction task ) 
	{
		if( task != null )
		{	
			task.DoWork();
		}
	}
}
