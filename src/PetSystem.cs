using UnityEngine;

public class PetSystem : MonoBehaviour {
	public UITransitionPanel	PetSubMenu;
	public static PetSystem 	ins;
	public Transform			Popup;
	public UITexture				PetSprite;
	public UILabel				PetCost;
	public UILabel				PetEarn;
	public UIButton				ConfirmButton;
	public UIButton				CancelButton;
	
	public AudioClip ScreenInSound;
	
	public bool Active {
		get;
		private set;
	}
	public UITransitionPanel panel;
	
	public UIButton CloseButton;
	
	void Awake() {
		ins = this;
		
		// On every dismissal, input stays blocked until the transition ends, and the sub-menu,
		// floor focus and beanz renderers are reset.
		panel.AddExitStartDelegate(()=>{
			UIManager.instance.blockInput = true;
			panel.AddTempTransitionDelegate( (UITransitionPanel pnl) => {
				UIManager.instance.blockInput = false;
			});
			PetSubMenu.Dismiss();
			FloorMenu.ins.Unfocus(false);
			CharacterBeanzRenderer.HideAll();
			Active = false;
		});
		
		UIEventListener.Get(CloseButton.gameObject).onClick += (GameObject go) => {
			ins.Close();
		};
		
		
		UIEventListener.Get(CancelButton.gameObject).onClick += (GameObject go) => {
			ClosePopup();
		};
		
		// A material of its own means the texture set in BuyPet changes only this sprite.
		PetSprite.material = new Material(Shader.Find("UnlitAlpha"));
	}
	
	/// <summary>
	/// Sets visibility to the pets when the tenemt is selected
	/// </summary>
	/// <param name="tenant">Tenant.</param>
	public void InitialCheck(Tenant tenant) {
		PetSubMenu.GetComponent<PetCollection>().Init(tenant);
	}

	public void Show(Tenant tenant) {
		// Opening is ignored while the craft menu is active.
		if (CraftMenu.ins.Active) {
			return;
		}
		
		FooterMenu.ins.SetMenuButtonState(false);

		Audio.PlayAudio(ScreenInSound);
		if (TutorialSystem.ins.isActive) {
			panel.AddTempStartCompleteDelegate(delegate(UITransitionPanel pnl) {
				TutorialSystem.ins.Continue();
			});
		}

		panel.BringIn();
		
		PetSubMenu.BringIn();
		// Init rebuilds the pet list for this tenant each time the menu opens.
		PetSubMenu.GetComponent<PetCollection>().Init(tenant);
		
		FloorMenu.ins.Focus(tenant.transform.name);
		
		Active = true;
	}

	/// <summary>
	/// Close this instance.
	/// </summary>
	public void Close() {
		FooterMenu.ins.SetMenuButtonState(true);
		panel.Dismiss();
	}

	/// <summary>
	/// Opens the confirmation prompt for after the user attempts to purchase a pet
	/// </summary>
	/// <param name="petImage">Pet image.</param>
	/// <param name="beanz">Cost of the pet.</param>
	/// <param name="gold">Cost of food per harvest.</param>
	public void BuyPet(Texture2D petImage, int beanz, int gold) {
		// Places the popup in front at z -300. ClosePopup moves it back to BelvaviaUtil.NIRVANA.
		Popup.localPosition = new Vector3(0, 0, -300);
		
		PetSprite.material.mainTexture = petImage;
		PetSprite.enabled = true;

		PetCost.text = beanz.ToString();
		PetEarn.text = gold.ToString();
	}
	
	public void ClosePopup() {
		Popup.position = BelvaviaUtil.NIRVANA;
	}
}
