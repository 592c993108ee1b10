/*
 * Shows either the panel of the running competition or the one for the next. OnEnable first shows
 * the running panel with empty text, then asks the backend for one competition in progress. If one
 * comes back, its name and first property are localized into title and description. If none does,
 * it asks for a future one: with a result it shows the countdown between its start and end dates,
 * and with none it hides both panels. When a request fails, the panels stay as they were set.
 */
using UnityEngine;
using System.Collections.Generic;
using CyteTec.Localization;
using System;

public class CompetitionModuleBehaviour : MonoBehaviour
{
	GameObject actualCompetition;
	GameObject comingCompetition;

	void Awake()
	{
		actualCompetition = transform.FindChild("ActualCompetition").gameObject;
		comingCompetition = transform.FindChild("ComingCompetition").gameObject;
	}
	private void OnEnable()
	{
		// Empty placeholder text while the request is pending.
		InitActual(String.Empty, String.Empty);
		BackendMethods3.EventGetCompetitions(CompetitionSituation.inprogress, Config.instance.COMMUNITY, 1, 1, (bool boolResponse, BackendResponse dataResponse) =>{
			if(boolResponse){
				List<object> listCompetitions = dataResponse.Response["competitions"] as List<object>;
				if(listCompetitions.Count != 0){
					Dictionary<string, object> currentCompetitions = listCompetitions[0] as Dictionary<string, object>;
					string idNameCompetition = currentCompetitions["name"] as string;

					List<object> listPropertiesCurrCompetition = currentCompetitions["properties"] as List<object>;
					string idPropertyDescriptionCompetition = string.Empty;
					// Properties may be absent or empty; the description then stays empty.
					if(null != listPropertiesCurrCompetition && listPropertiesCurrCompetition.Count > 0){
						idPropertyDescriptionCompetition = listPropertiesCurrCompetition[0] as string;
					}
					InitActual(idNameCompetition,idPropertyDescriptionCompetition);
				}else{
					//Get future competition.
					BackendMethods3.EventGetCompetitions(CompetitionSituation.future, Config.instance.COMMUNITY, 1, 1, (bool boolResponseComing, BackendResponse dataResponseComing) =>{
						if(boolResponseComing){
							// Reuses the outer list variable, which the nested callback captures.
							listCompetitions = dataResponseComing.Response["competitions"] as List<object>;
							if(listCompetitions.Count > 0){
								Dictionary<string, object> comingCompetitions = listCompetitions[0] as Dictionary<string, object>;
								List<object> dates = comingCompetitions["dates"] as List<object>;
								// Convert.ToDateTime parses with the current culture; the first
								// date is the start and the second the end.
								DateTime dtStart = Convert.ToDateTime(dates[0] as string);
								DateTime dtEnd = Convert.ToDateTime(dates[1] as string);
								InitComing(dtStart, dtEnd);
							}else if(listCompetitions.Count == 0){
								//No future competition.
								InitComing();
							}
						}
					});
				}
			}
		});
	}

	public void InitActual(string title, string description){
		actualCompetition.SetActive(true);
		comingCompetition.SetActive(false);
		// Title and description are treated as localization keys.
		actualCompetition.transform.FindChild("TitleCompetition").GetComponent<UILabel>().text = Localization.Localize(title);
		actualCompetition.transform.FindChild("DescriptionCompetition").GetComponent<UILabel>().text = Localization.Localize(description);
	}

	/// <summary>
	/// This overload hides both panels.
	/// </summary>
	public void InitComing(){
		actualCompetition.SetActive(false);
		comingCompetition.SetActive(false);
	}

	public void InitComing(DateTime dtInit, DateTime dtEnd){
		actualCompetition.SetActive(false);
		comingCompetition.SetActive(true);
		comingCompetition.GetComponent<CompetitionProgressBarBehaviour>().Init(dtInit, dtEnd);
	}


}
