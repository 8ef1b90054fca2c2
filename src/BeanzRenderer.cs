/*
 * Holds two scene components. BodyJar drives a jar display for one part: progress label, material
 * tint, unlock glow, a bobbing item image, and a tutorial-only move to the front.
 * CharacterBeanzHarvest follows a character model and handles taps on its box. Once DataStorage's
 * character section is available, a tap harvests the character's stored beanz if it is flagged
 * harvestable with a positive balance; otherwise it opens the pet view. A harvest records a
 * target, clears the flag locally, plays BeanzInteractiveHarvest and zeroes the BeanzIncrementer
 * balance.
 */
using UnityEngine;
using System.Collections;
using System;

public class BodyJar : MonoBehaviour {
	public UISprite Platform;

	public UISprite GlassGlobe;
	public UISprite ItemImage;
	public UISprite Glow;
	public string	PartID;

	public UILabel	Progress;

	Vector3 oldPos;
	void Awake()
	{
		// Remembered so Reset can return the jar after BringToFront.
		oldPos = transform.localPosition;
		ItemImage.enabled = false;
		Glow.enabled = false;
		GlassGlobe.color = new Color(0.5f,1,0.7f,0.7f);
		StartCoroutine(hoverItem());		
	}
	
	public void SetProgress(int progress, int outOf)
	{
		transform.name = "[BodyJar] " + PartID;
		Glow.enabled = false;
		Progress.enabled = true;
		// Example: 3 of 5 shows "3/5", while 5 of 5 shows an empty label.
		Progress.text = progress == outOf ? "" :  "" + progress + "/" + outOf;
	}
	
	public void HideProgress()
	{
		Progress.enabled = false;
	}
	
	public void SetMaterialStrength(float percent)
	{
		// Sets all three colour channels to percent, from black at 0 to white at 1.
		ItemImage.color = new Color(percent,percent,percent,1);
	}
	
	public void HideImage()
	{
		ItemImage.enabled = false;	
	}
	
	public void Unlock()
	{
		// Unlocking swaps the glass globe for the glow.
		Glow.enabled = true;
		GlassGlobe.enabled = false;
	}
	
	public void Show()
	{
		hide(false);
	}
	
	
	public void Hide()
	{
		hide(true);
	}
	
	/// <summary>
	/// Toggles all five widgets together.
	/// </summary>
	void hide(bool hidden)
	{
		GlassGlobe.enabled = !hidden;
		ItemImage.enabled = !hidden;
		Glow.enabled = !hidden;
		Progress.enabled = !hidden;
		Platform.enabled = !hidden;
	}
	
	
	/// <summary>
	/// Acts only during the tutorial, moving the jar forward to z -500. Reset runs on the next
	/// onContinue and unsubscribes itself, so it runs once.
	/// </summary>
	public void BringToFront()
	{
		if(TutorialSystem.ins.isActive)
		{
			FooterMenu.ins.Reset();
			transform.localPosition = new Vector3(transform.localPosition.x,transform.localPosition.y,-500);
			TutorialSystem.onContinue += Reset;
		}
	}
	
	void Reset()
	{
		TutorialSystem.onContinue -= Reset;
		transform.localPosition = oldPos;
	}
	
	IEnumerator hoverItem()
	{
		// Random phase and speed per jar, so the jars bob out of step.
		float angle = UnityEngine.Random.Range(0,360);
		float speed = UnityEngine.Random.Range(0.8f,1.2f);
		Vector3 itemPos = ItemImage.transform.localPosition;
		while(true)
		{
			// Bobs 10 units up and down; angle is in radians and wraps at 2π.
			ItemImage.transform.localPosition = itemPos + new Vector3(0,Mathf.Sin(angle) * 10,0);
			
			
			angle += (Time.deltaTime) * speed;
			if(angle > Mathf.PI * 2)
				angle -= Mathf.PI * 2;
							
			yield return null;
		}
	}
}

public class CharacterBeanzHarvest : MonoBehaviour
{
	public Transform			characterModel;	
	public string				characterName;
	public CharacterBeanzRenderer	beanzInfo;
	public UIButton				characterBox;
	
	
	bool ready = false;
	bool continuedTutorial = false;
    readonly DateTime zeroTime = new DateTime( 1970, 1, 1 );
	void Awake()
	{		
		// Poke is attached at once; OnTap is attached only by SetupHarvester, so after setup a tap
		// runs both.
		UIEventListener.Get( characterBox.gameObject ).onClick += Poke;
				
		if ( DataStorage.ready() ) 
		{
			SetupHarvester();
		}
		else
		{
			DataStorage.onDatabaseReady += ()=>{SetupHarvester();};
		}		
	}
	
	
	
	void OnEnable()
	{
	}
	
	void OnDisable()
	{
	}
	void SetupHarvester()
	{
		// If the section is missing, OnTap is never attached and ready stays false.
		if ( !DataStorage.db.Has ( "user_game_world_characters" ) )
		{
			AyLog.LogError ( "user_game_world_characters not found!" );
			return;
		}	
		
		
		UIEventListener.Get( characterBox.gameObject ).onClick += OnTap;	
		ready = true;	
	}
	
	public void AssignTenant(Transform t)
	{
		characterModel = t;
		characterName = t.name;
	}
	
	void Update()
	{
		if ( characterModel != null )
		{
			// Follows the assigned model every frame.
			transform.position = characterModel.position;
		}
	}
	
	void Tick()
	{
		if ( !ready ) { return; }
		
		UpdateBeanzInfo();	
	}
	
	public void Hide(bool h)
	{		
		collider.enabled = !h;
		hide( transform , h );
	}
			
	public void HideBeanzInfo(bool hidden)
	{		
		if(hidden) {
			beanzInfo.Hide();
		} else {
			beanzInfo.Show();
		}	
	}		

		
	/// <summary>
	/// The beanzInfo subtree is skipped entirely, so its widgets keep their own visibility.
	/// </summary>
	void hide( Transform r , bool h )
	{
		//	Skip UI stuff
		if ( r == beanzInfo.transform ){ return; }
		
		//	Perform operation
		if ( r.renderer != null )
		{
			r.renderer.enabled = !h;
		}
		
		//	Recur on children
		foreach ( Transform t in r )
		{
			hide( t , h );
		}
	}
	
	
	
	void UpdateBeanzInfo()
	{				
	}
	

	
	void OnTap(GameObject go)
	{	
		// Does nothing until AssignTenant has set a name.
		if ( string.IsNullOrEmpty( characterName  ) ) { return; }
		
		if ( DataStorage.db["user_game_world_characters"][characterName].Get<string>("progress") == "hidden" )
		{
			return;
		}
			
		JSObject character = DataStorage.db["user_game_world_characters"][characterName];
		// Both the client-side flag and a positive stored balance are needed.
		bool ready_to_harvest = character.Get<bool>("harvestable_cl") && character["currencies"]["beanz"].Get<int>("balance") > 0;
		
		
		CharacterBeanzRenderer.HideAll();
			
		// The tutorial is advanced only on this component's first tap.
		if ( TutorialSystem.ins.isActive && !continuedTutorial ){ continuedTutorial = true; TutorialSystem.ins.Continue(); }		
		
		
		if ( ready_to_harvest )
		{
			//	Get the balance
			int balance = DataStorage.db["user_game_world_characters"][characterName]["currencies"]["beanz"].Get<int>("balance");
			Harvest.AddHarvestTarget ( characterName, "Character", balance );
			
			
			// Cleared so a second tap cannot harvest the same balance again.
			DataStorage.db["user_game_world_characters"][characterName].Set("harvestable_cl",false);			

			// The animation starts at the model and is parented under this object's parent.
			BeanzInteractiveHarvest.Play( characterModel.position, balance, 0, base.transform.parent );
			BeanzIncrementer.SetBalance(characterName,0);
			UpdateBeanzInfo();
		}
		else //	Not ready to harvest yet
		{
			// Taps on a character not ready to harvest open the pet view.
			PetSystem.ins.Show(characterModel.GetComponent<Tenant>());
		}									
	}
	
	
	void Poke(GameObject go)
	{
		AyLog.Log("POKE");
		characterModel.GetComponent<Tenant>().Poke();
	}
	
	
#region Time Functions
	DateTime ConvertFromUnixTime( int unixtime )
	{		
		return zeroTime.AddSeconds(unixtime);
	}
	
	int ConvertToUnixTime( DateTime utctime )
	{
		return (int)(utctime - zeroTime).TotalSeconds;
	}
#endregion
}
