/*
 * Runs a slot machine screen that gathers its child reels in order and starts them together. When
 * the last reel settles, it pays the award for the largest number of matching items. Award amounts
 * come from comma-separated game config and depend on the account's VIP status. They are refreshed
 * on enable and whenever vip_user changes, which also swaps the background and avatar textures.
 * Reels are chained through the static Slot.onFinish event: a finishing reel may release the next
 * one, and the last triggers the payout. init either starts a spin or closes the won screen.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using NvUtil;
using CyteTec.Localization;

public class SlotMachineBehaviour : MonoBehaviour
{
	private Transform text;
	private Transform textNum;
	private Transform subtitle;
	private Transform mainButton;
	private Transform win;
	private UITexture backgroundTexture;
	private UITexture avatarTexture;
	private GameObject vipInfo;

	private List<Slot> slots;
	private List<int> awards;


   void Awake()
   {
		slots = new List<Slot>();
		
		// Child order under ClippingSlots/Slots is the reel order used for chaining and payout;
		// children without a Slot are skipped.
		var trSlots = transform.FindChild("ClippingSlots/Slots");
		if (trSlots != null)
		{
  			for (int i = 0; i < trSlots.childCount; i++)
  			{
  				var slot = trSlots.GetChild(i).GetComponent<Slot>();
  				
  				if (slot != null)
  				{
  					slots.Add(slot);
  				}
  			}
		}
		text = transform.FindChild("Win/RewardSlotAnimation/Text");
		textNum = transform.FindChild("Win/RewardSlotAnimation/TextNum");
		subtitle = transform.FindChild("Text/Subtitle");
		win = transform.FindChild("Win");
		mainButton = transform.FindChild("Buttons/PlayButton");
		backgroundTexture = transform.Find ("BackgroundPanel/ClippingBG").GetComponent<UITexture> ();
		avatarTexture = transform.Find ("GlassSlotAndAvatar/Avatar").GetComponent<UITexture> ();
		vipInfo = transform.Find ("Buttons/VIPInfo").gameObject;
   }

		// Use this for initialization
		void Start ()
		{
				Account.instance.AddObjectListener ("vip_user", OnVIPChanged);
		}

		void OnDestroy ()
		{
				Account.instance.RemoveObjectListener ("vip_user", OnVIPChanged);
		}

	private void OnVIPChanged (string progId, int before, int after)
	{

		awards = new List<int> ();


		string premioSlot = GameInfo.instance.GetValue ("slot_machine", "config", null).ToString ();
		string premioSlotVip = GameInfo.instance.GetValue ("slot_machine_vip", "config", null).ToString ();


		// Entry i is the award for i+1 matching reels, so each config needs at least as many
		// entries as there are Awards children.
		string[] premioArray = Account.instance.IsVIP ? premioSlotVip.Split (new char[]{','}) : premioSlot.Split (new char[]{','});
		string[] premioArrayVip = premioSlotVip.Split (new char[]{','});
		int i = 0;

		foreach (Transform premio in transform.Find("Awards").GetComponent<Transform>()) {

			awards.Add (Convert.ToInt32 (premioArray [i]));
			// Each label shows the amount with group separators in the current culture, followed
			// by a fixed symbol.
			premio.GetComponent<UILabel> ().text = string.Format ("{0}{1}{2}{3}", "= ", (awards [i]).ToString("N0",Localization.instance.CurrentCultureInfo), " ", '≠');

			i++;
		}

		i = 0;

		foreach (Transform premio in vipInfo.transform.Find("Awards").GetComponent<Transform>()) {
			
			// The VIP panel lists VIP amounts whatever the account's status.
			int num = Convert.ToInt32 (premioArrayVip [i]);
			premio.GetComponent<UILabel> ().text = string.Format ("{0}{1}{2}{3}", "= ", num.ToString("N0",Localization.instance.CurrentCultureInfo), " ", '≠');
			
			i++;
		}

		SetVIP (Account.instance.IsVIP);
	}

   void OnEnable()
   {
		// Fills the labels before subscribing, with arguments that OnVIPChanged does not read.
		OnVIPChanged (string.Empty, -1, -1);
       Slot.onFinish += onFinishSlot;
   }
   
   void OnDisable()
   {
       Slot.onFinish -= onFinishSlot;
   }
   
   public void onFinishSlot(object sender, EventArgs a)
   {
		Slot slot = sender as Slot;
		if(slot != null)
		{
			// onFinish is static and raised by every Slot, so reels not belonging to this machine
			// are ignored.
			int indexFinish = slots.FindIndex(delegate(Slot slotParam){ return slotParam == slot; });
			if(indexFinish >= 0)
			{
				if(indexFinish < (slots.Count - 1))
				{
					// A next reel with no rolling time of its own spins until the previous one
					// stops, so such reels stop one after another in child order.
					if(slots[indexFinish + 1].ConfigRollingTime <= 0)
					{
						slots[indexFinish + 1].StartRandomStopping();
					}
				}
				else
				{
					// Only the last reel in order triggers the payout and unlocks the play button.
					getAward();
					mainButton.collider.enabled = true;
				}
			}
		}
   }
   
   
   void init()
   {
		// A visible win panel means a spin has already paid out, so this call resets the texts and
		// hides the machine rather than spinning again.
		if (win.gameObject.activeSelf)
		{
			reset ();
			Quit();
		}
		else
		{
			foreach(Slot slot in slots)
			{
				slot.StartRolling();
			}
			// The collider stays off until the last reel finishes, which blocks a second spin
			// while reels move.
			mainButton.collider.enabled = false;
		}
   }
   
   void getAward()
   {
		int max = 0;		
		Dictionary<int, int> sameItems = new Dictionary<int, int>();
		foreach(Slot slot in slots)
		{
			int itemSelected = slot.GetItemSelected();
			int count = (sameItems.ContainsKey(itemSelected)) ? (sameItems[itemSelected] + 1) : 1;
			sameItems[itemSelected] = count;
			if(max < count)
			{
				max = count;
			}
		}
		// Example: items 2, 5, 2 give counts {2: 2, 5: 1}, max 2 and awards[1]; at least one reel
		// is needed, and there must be as many awards as reels.
		int aw = awards[max - 1];

		text.GetComponent<UILabel>().text = Localization.Localize("has_ganado",aw);
		textNum.GetComponent<UILabel>().text = "+" + aw.ToString();
		subtitle.GetComponent<UILabel>().text = Localization.Localize("Mañana");
		mainButton.GetComponentInChildren<UILabel>().text = Localization.LocalizeMod("Aceptar", 1);
		win.gameObject.SetActive(true);

		// The callback only logs; the amount shown above does not depend on its result.
		Account.instance.AddCredits (aw, (ok, credits) => { 
			Logging.Log("AddCredits in SlotMachine");
		});

   }
   
   void reset()
   {
		subtitle.GetComponent<UILabel>().text = Localization.Localize("CONSIGUE TU PREMIO DIARIO");
		mainButton.GetComponentInChildren<UILabel>().text = Localization.LocalizeMod("Jugar", 1);
		win.gameObject.SetActive(false);
   }
   
   void Quit()
   {
       gameObject.SetActive(false);
   }

	private void SetVIP (bool isVIP) {
		Texture background = null;
		Texture avatar = null;

		if (isVIP) {
			// Each call loads and instantiates a fresh texture copy for the chosen status.
			background = Instantiate (Resources.Load("Slotmachine/SlotBackgroundVip")) as Texture;
			avatar = Instantiate (Resources.Load("Slotmachine/avatar_slot_VIP")) as Texture;
		} else {
			background = Instantiate (Resources.Load("Slotmachine/SlotBackgroundNormal")) as Texture;
			avatar = Instantiate (Resources.Load("Slotmachine/avatar_slot_normal")) as Texture;
		}

		backgroundTexture.mainTexture = background;
		avatarTexture.mainTexture = avatar;
		// The panel listing VIP amounts is shown only to non-VIP accounts.
		vipInfo.SetActive (!isVIP);
	}

}
