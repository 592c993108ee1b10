/*
 * Slides a toolbar up and down and opens or closes its settings table with tweens. Awake checks
 * every inspector reference, throwing ArgumentNullException for any missing one, and maps each of
 * the two tables to its UIGridPositioned. It also works out the toolbar's deployed and undeployed
 * heights and subscribes to the table and button events, which OnDestroy unsubscribes. Table
 * updates only request a grid reposition. Settings deployment moves the table by its child count
 * and margin, and keeps the background stretching while the tween runs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class ToroBarUIBehaviour : MonoBehaviour {
	public ToroBarBehaviour torobar;
	public ToroBarTableBehaviour torobarGeneral;
	public ToroBarTableBehaviour torobarSettings;
	public ToroBarButtonDeploymentBehaviour torobarButtonDeploy;
	public ToroBarButtonSettingsBehaviour torobarButtonSettings;
	public UIGameObjectStrech strechBackgrounDeployment;
	
	/// <summary>
	/// Holds only the two tables registered in Awake. Any other table makes GetGridPositionedFrom
	/// throw.
	/// </summary>
	IDictionary<ToroBarTableBehaviour, UIGridPositioned> torotableToGrid;
	
	/// <summary>
	/// Both heights come from the starting position and torobar.height. A bar starting deployed at
	/// y 0 with height 40 undeploys to y 40.
	/// </summary>
	float torobarYDeployed;
	float torobarYUndeployed;
	
	void Awake() {
		if(null == torobar)
			throw new System.ArgumentNullException("torobar");
		if(null == torobarGeneral)
			throw new System.ArgumentNullException("torobarGeneral");
		if(null == torobarSettings)
			throw new System.ArgumentNullException("torobarSettings");
		if(null == torobarButtonDeploy)
			throw new System.ArgumentNullException("torobarButtonDeploy");
		if(null == torobarButtonSettings)
			throw new System.ArgumentNullException("torobarButtonSettings");
		if(null == strechBackgrounDeployment)
			throw new System.ArgumentNullException("strechBackgrounDeployment");
		
		this.torotableToGrid = new Dictionary<ToroBarTableBehaviour, UIGridPositioned>();
		
		UIGridPositioned tableTasks = torobarGeneral.transform.GetComponent<UIGridPositioned>();
		if(null == tableTasks) {
			throw new System.ArgumentNullException(
				string.Format("UIGridPositioned extpected at: {0}", 
					GameObjectUtil.GetBrachPath(torobarGeneral.gameObject)
					)
				);
		}
		this.torotableToGrid[torobarGeneral] = tableTasks;
		
		UIGridPositioned tableSettings = torobarSettings.transform.GetComponent<UIGridPositioned>();
		if(null == tableSettings) {
			throw new System.ArgumentNullException(
				string.Format("UIGridPositioned extpected at: {0}", 
					GameObjectUtil.GetBrachPath(torobarSettings.gameObject)
				)
			);
		}
		this.torotableToGrid[torobarSettings] = tableSettings;
		
		// The starting position counts as whichever end initialState names, and the other end is
		// derived from it.
		if(torobar.initialState == ToroBarDeployment.DEPLOYED) {
			this.torobarYDeployed = torobar.transform.localPosition.y;
			this.torobarYUndeployed = this.torobarYDeployed + this.torobar.height;
		} else {
			this.torobarYUndeployed = torobar.transform.localPosition.y;
			this.torobarYDeployed = this.torobarYUndeployed - this.torobar.height;
		}
		
		torobarGeneral.OnUpdated += this.OnTorobarTableUpdated;
		torobarSettings.OnUpdated += this.OnTorobarTableUpdated;
		torobarButtonDeploy.OnToroBarDeployment += this.OnToroBarDeployment;
		torobarButtonSettings.OnToroBarSettingsDeployment += this.OnToroBarSettingsDeployment;
	}
	
	void OnDestroy() {
		torobarGeneral.OnUpdated -= this.OnTorobarTableUpdated;
		torobarSettings.OnUpdated -= this.OnTorobarTableUpdated;
		torobarButtonDeploy.OnToroBarDeployment -= this.OnToroBarDeployment;
		torobarButtonSettings.OnToroBarSettingsDeployment -= this.OnToroBarSettingsDeployment;
	}
	
	void OnTorobarTableUpdated(ToroBarTableBehaviour torobarTable) {
		UIGridPositioned tableUI = this.GetGridPositionedFrom(torobarTable);
		
		// Asks the grid to lay out its children again after the table contents change.
		tableUI.repositionNow = true;
	}
	
	void OnToroBarDeployment(ToroBarDeployment state) {
		float y = state == ToroBarDeployment.DEPLOYED ? this.torobarYDeployed : this.torobarYUndeployed;
		
		// Only y changes. x and z are read from the current position, so the tween moves the bar
		// vertically.
		TweenPosition.Begin(
				torobar.gameObject, 
				torobar.duration, 
				new Vector3(torobar.transform.localPosition.x, y, torobar.transform.localPosition.z)
			);
	}
	
	void OnToroBarSettingsDeployment(ToroBarSettingsDeployment state, ToroBarButtonSettingsBehaviour instance) {
		// Each target is computed from the button's stored initial position, so repeated toggles
		// do not add up.
		float x = instance.initialPosition.x;
		float y = instance.initialPosition.y;
		float z = instance.initialPosition.z;
		
		UIGridPositioned tableUI = this.GetGridPositionedFrom(instance.table);
		tableUI.repositionNow = true;
		
		if(state == ToroBarSettingsDeployment.DEPLOYED) {
			// Moves down one cellWidth per child, then by margin. With 3 children, cellWidth 50,
			// margin 10 and initial y 0, the open target is y -160 and the closed target is y 10.
			for(int i = 0, childs = tableUI.transform.childCount; childs > i; ++i) {
				Transform child = tableUI.transform.GetChild(i);
				y -= tableUI.cellWidth;
			}
			y -= tableUI.margin;
		} else {
			y += tableUI.margin;
		}
		
		TweenPosition.Begin(
				tableUI.gameObject, 
				instance.duration, 
				new Vector3(x, y, z)
			).onFinished += this.OnToroBarSettignsDeploymentFinished;
		
		// Background stretching follows the table only while the tween runs. The finished handler
		// turns it off.
		this.strechBackgrounDeployment.repositionAuto = true;
	}
	
	void OnToroBarSettignsDeploymentFinished(UITweener tween){
		// The handler removes itself so a reused tween does not call it again on later runs.
		tween.onFinished -= this.OnToroBarSettignsDeploymentFinished;
		this.strechBackgrounDeployment.repositionAuto = false;
	}
	
	UIGridPositioned GetGridPositionedFrom(ToroBarTableBehaviour torobarTable) {
		if(null == torobarTable)
			throw new ArgumentNullException("torobarTable");
		
		// A missing key gives null here, which is then turned into an exception naming the table's
		// path.
		UIGridPositioned gribPositioned = SecureDictionaryAccesor.Get<UIGridPositioned>(this.torotableToGrid, torobarTable, null);
		if(null == gribPositioned) {
			throw new ArgumentNullException(
				string.Format(
					"Unknown ToroBar Table at: {0}",
					GameObjectUtil.GetBrachPath(torobarTable.gameObject)
				)
			);
		}
		
		return gribPositioned;
	}
}
