/*
 * Shows one VIP purchase option. InstantiateNew builds the item from a prefab, stores its option
 * dictionary and list position, and names it after the month. The labels and best-value badge are
 * filled from the dictionary's Month, Price and BestValue entries.
 */
using UnityEngine;
using System.Collections.Generic;
using CyteTec.Localization;

	public class VipItemBehaviour : MonoBehaviour
	{

		private UIPanel bestValue;

		private UILabel monthsLabel, buttonLabel;

		public Dictionary<string, string> vipOption { get; private set; }

		private int position;

		public int Position
		{
			get
			{
				
				return this.position;
				
			}
		}
		
		// Init
		void Awake ()
		{
			// Instantiate UI elements	
			bestValue = transform.FindChild("BestValue").GetComponent<UIPanel>();
			monthsLabel = transform.FindChild ("Months/Label").GetComponent<UILabel> ();
			buttonLabel = transform.FindChild("Buy/Button/Label").GetComponent<UILabel> ();
		}
		
		public static GameObject InstantiateNew (Dictionary<string, string> vipOption, int pos)
		{
			GameObject newElem = Instantiate (Resources.Load ("VipPopup/VipItem")) as GameObject;
			
			VipItemBehaviour item = newElem.GetComponent<VipItemBehaviour> ();

			item.position = pos;

			item.vipOption = vipOption;
			
			item.gameObject.name = string.Format("{0}{1}", "VipItem" ,vipOption["Month"]);
			
			return newElem;
		}

		/// <summary>
		/// Awake and OnEnable run inside Instantiate, before InstantiateNew sets vipOption, so
		/// Start does the first fill and OnEnable refreshes on later re-enables.
		/// </summary>
		void Start(){

			LoadVipOption();
		}

		void OnEnable(){

			LoadVipOption();
		}

		private void LoadVipOption(){

			if (vipOption != null) {

			
					monthsLabel.text = CyteTec.Localization.Localization.Localize ("vip_month", vipOption["Month"]);

					buttonLabel.text = CyteTec.Localization.Localization.Localize("vip_menu_button", vipOption["Price"]);

					// Only the exact string "true" shows the badge; alpha 0 hides it without
					// disabling the panel.
					if (vipOption["BestValue"] == "true"){

						bestValue.alpha = 1;
                    
					} else {
                    
						bestValue.alpha = 0;                  
					}
			}
		}
	}
