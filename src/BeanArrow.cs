/*
 * Drives a bobbing bean indicator for a placeable, character or pet, and shows it only while that
 * record holds beanz to harvest. Setting ID accepts a value only if the matching table has it,
 * then registers Tick with BeanzIncrementer; OnDestroy removes the tick. Each tick reads the
 * balance and calls show or hide. show also checks the harvestable flag and CraftMenu before
 * SetVisible switches the arrow, the bean sprites and the collider.
 */
using UnityEngine;
using System.Collections;

public class BeanArrow : MonoBehaviour {
	public enum BeanType{
		PLACEABLE,
		CHARACTER,
		PET
	};
	
	public BeanType beanType;

	public UISprite[] ExtraBeanz;	
	public UISprite SingleBean;	
	public UISprite Arrow;
	public bool levelUp; 

	private string _ID = "unassigned";
	public string ID{
		get{
			return _ID;
		}
		set{
			// An unknown ID leaves _ID unchanged and registers no tick, and the arrow is hidden
			// either way.
			switch(beanType){
				case BeanType.PLACEABLE:
					if(DataStorage.db["user_game_world_placeables"].Has(value))
					{
						_ID = value;
						BeanzIncrementer.AddTick(Tick);
					}
					break;
				case BeanType.CHARACTER:
					if(DataStorage.db["user_game_world_characters"].Has(value))
					{	_ID = value;
						BeanzIncrementer.AddTick(Tick);
					}
					break;
				case BeanType.PET:
					// The pet case checks the same characters table as the character case.
					if(DataStorage.db["user_game_world_characters"].Has(value))
					{
						_ID = value;
						BeanzIncrementer.AddTick(Tick);
					}
					break;
			}

			hide();
		}
	}

	void OnEnable(){
		// Pets bob by 1 unit and everything else by 10.
		StartCoroutine(Animate(transform.localPosition, beanType == BeanType.PET ? 1 : 10));
	}

	public void ResetAnimation(Vector3 start, float distMod = 10){
		StopAllCoroutines();
		StartCoroutine( Animate(start, distMod) );
	}

	IEnumerator Animate(Vector3 start, float distMod = 10){
		float i = 0;
		float speed = Random.Range(0.7f, 1.1f);
		while(true){
			// With distMod 10, the sine offset moves the arrow between 10 below and 10 above
			// start.
			transform.localPosition = start + Mathf.Sin(i) * distMod * Vector3.up;
			i += Time.deltaTime * speed;
			yield return null;

			// Wraps the phase after each full cycle and picks a new speed, so separate arrows
			// drift out of step.
			if(i >= Mathf.PI * 2){
				i-= Mathf.PI * 2;
				speed = Random.Range(0.7f, 1.1f);
			}
		}
	}

	void OnDestroy(){
		BeanzIncrementer.RemoveTick(Tick);
	}
	
	public void Show(){
		show();
	}
	
	void show(){
		if(this == null)
			return;
		if(beanType == BeanType.PLACEABLE && DataStorage.db["user_game_world_placeables"][ID].Get<bool>("harvestable_cl") == false)
		{
			hide();
			return;
		}
		
		if(beanType == BeanType.CHARACTER && DataStorage.db["user_game_world_characters"][ID].Get<bool>("harvestable_cl") == false)
		{
			hide();
			return;
		}

		if(beanType == BeanType.PET && DataStorage.db["user_game_world_characters"][ID].Get<bool>("harvestable_pet_cl") == false)
		{
			hide();
			return;
		}
		if(CraftMenu.ins.Active)
			return;

		SetVisible();
	}
	
	void hide(){
		SetVisible(false);
	}


	void SetVisible(bool vis = true){
		if(Arrow == null)
			return;

		Arrow.enabled = vis;
		// levelUp chooses between the single bean and the set of extra beans; hiding turns all of
		// them off.
		SingleBean.enabled = vis ? levelUp == false : false;
		collider.enabled = vis;
		foreach(var sprite in ExtraBeanz)
			sprite.enabled = vis ? levelUp : false;
	}
	
	
	void Tick(){
		// Does nothing until ID has been set to a record that exists.
		if(_ID == "unassigned")
			return;
		
		switch(beanType){
			case BeanType.PLACEABLE:
				if(DataStorage.db["user_game_world_placeables"][_ID].Get<string>("progress") == "hidden")
				{
					hide(); return;
				}
				if(DataStorage.db["user_game_world_placeables"][_ID]["currencies"]["beanz"].Get<int>("balance") > 0)
					show();
				else
					hide();
				break;
			case BeanType.CHARACTER:
				
				if(DataStorage.db["user_game_world_characters"][_ID]["currencies"]["beanz"].Get<int>("balance") > 0)
					show();
				else
					hide();
				break;

			case BeanType.PET:
				if(DataStorage.db["user_game_world_characters"][_ID]["currencies"]["petbeanz"].Get<int>("balance") > 0)
					show();
				else
					hide();
				break;
		}
	}

	public void SetBeanFacing(bool left){
		Vector3 scale = SingleBean.transform.localScale;
		// Takes the absolute x scale and negates it for right-facing, so calling this again with
		// the same value never flips the sprite back.
		scale.x = Mathf.Abs(scale.x) * (left ? 1 : -1);
		SingleBean.transform.localScale = scale;

		foreach(UISprite sprite in ExtraBeanz){
			scale = sprite.transform.localScale;
			scale.x = Mathf.Abs(scale.x) * (left ? 1 : -1);
			sprite.transform.localScale = scale;
		}
	}

}
