/*
 * Keeps one persistent instance holding offline game settings and turns two slider positions into
 * speed and numIAs values, writing each value to the label beside its slider. Both properties stay
 * 0 until their slider first reports a change.
 */
using UnityEngine;
using Sfs2X;
using Sfs2X.Core;
using Sfs2X.Entities;
using Sfs2X.Util;


public class OfflineConfig : MonoBehaviour
{
	private static OfflineConfig _instance;
	private GameObject speedSliderLableGO;
	private GameObject speedSliderGO;
	private GameObject playersSliderGO;
	private GameObject playersSliderLableGO;

	public OfflineConfig() 
	{
	}
	
	public static OfflineConfig instance { get { return _instance; } }
	
	// --- PARAMETERS

	public int speed { get; set; }
	public int numIAs { get; set; }
	public string skin { get; set; }

	void Awake()
	{
		// Keeps the first instance across scene loads and destroys later copies; the child lookups
		// below run in both branches and throw if a named child is missing.
		if(_instance != null && _instance != this)
		{
			DestroyObject(gameObject);
		}
		
		else
		{
			_instance = this;
			DontDestroyOnLoad(gameObject);
		}

		speedSliderGO = transform.FindChild("Speed/Slider").gameObject;
		speedSliderLableGO = transform.FindChild("Speed/LabelSpeed").gameObject;
		playersSliderGO = transform.FindChild("Players/Slider").gameObject;
		playersSliderLableGO = transform.FindChild("Players/LabelPlayers").gameObject;
	}

	void OnSliderChange(float sliderValue) {

		// With 5 steps, a value of 0.6 gives CeilToInt(2.4) = 3 and speed 8; steps 0 to 4 give
		// speed 2 to 10 in twos, and any other step keeps the previous speed.
		int stepValue = Mathf.CeilToInt(sliderValue * (speedSliderGO.GetComponent<UISlider>().numberOfSteps - 1));

		switch (stepValue)
		{
			case 0:
				speed = 2;
				break;
			case 1:
				speed = 4;
				break;
			case 2:
				speed = 6;
				break;
			case 3:
				speed = 8;
				break;
			case 4:
				speed = 10;
				break;
		}
		
		speedSliderLableGO.GetComponent<UILabel>().text = speed.ToString();
	}

	void OnPlayersSliderChange(float sliderValue) {
		
		// Steps 0 to 4 set numIAs to 1 to 5 and any other step sets 6; e.g. with 7 steps a value
		// of 1 gives step 6 and numIAs 6.
		int stepValue = Mathf.CeilToInt(sliderValue * (playersSliderGO.GetComponent<UISlider>().numberOfSteps - 1));
		
		switch (stepValue)
		{
		case 0:
			numIAs = 1;
			break;
		case 1:
			numIAs = 2;
			break;
		case 2:
			numIAs = 3;
			break;
		case 3:
			numIAs = 4;
			break;
		case 4:
			numIAs = 5;
			break;
		default:
				numIAs = 6;
			break;
		}
		
		playersSliderLableGO.GetComponent<UILabel>().text = numIAs.ToString();
	}
}
