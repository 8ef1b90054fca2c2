using UnityEngine;

/// <summary>
/// A monster living in its room, with the pet that keeps it company.
/// </summary>
public class Tenant : MonoBehaviour {
	
	public enum TenantPosition {
		FG,
		EDIT
	}
	
	public Room MyRoom;
	public BeanArrow beanArrow;
	
	private Transform pet;
	private Material petMaterial;	// made at the first adoption; the next ones load their image into it
	private bool hidden;
	private TenantPosition position = TenantPosition.FG;
	
	private readonly Vector3 petOffset = new Vector3(-90f, -10f, -10f);		// beside the monster, on the floor
	private readonly Vector3 petEditOffset = new Vector3(-60f, -10f, -10f);	// closer while the room is in edit mode
	
	/// <summary>
	/// Gives the monster its pet object; it stays hidden until a pet is adopted.
	/// </summary>
	public void AssignPet(Transform p) {
		pet = p;
		pet.name = "[Pet] " + name;
		// A sibling of the monster, so placePet's offsets add to the monster's localPosition in
		// the same space.
		pet.parent = transform.parent;
		pet.localScale = Vector3.one;
		Pet petScript = pet.GetComponent<Pet>();
		petScript.TenantID = name;
		petScript.EnableArrow();
		pet.gameObject.SetActiveRecursively(false);
	}
	
	/// <summary>
	/// Shows the pet with the given id beside the monster.
	/// </summary>
	public void AdoptPet(string petID) {
		// AssignPet must come first; pet is null until then.
		Pet petScript = pet.GetComponent<Pet>();
		petScript.ID = petID;
		// Stays inactive while the monster is hidden. HideTenant shows it later because its ID is
		// set.
		pet.gameObject.SetActiveRecursively(!hidden);
		
		UITexture image = pet.GetComponent<UITexture>();
		if (petMaterial == null) petMaterial = new Material(Shader.Find("UnlitAlpha"));
		image.material = petMaterial;
		AySingleton<MMImageLoader>.instance.SetMaterial(image.material, "Icon" + petID, MMImageLoader.TextureType.PETS, 128, 128, null);
		placePet();
	}
	
	public void AbandonPet() {
		// A cleared ID keeps HideTenant from showing the pet again.
		pet.GetComponent<Pet>().ID = null;
		pet.gameObject.SetActiveRecursively(false);
	}
	
	public void HideTenant(bool hide) {
		hidden = hide;
		gameObject.SetActiveRecursively(!hide);
		if (pet != null && !string.IsNullOrEmpty(pet.GetComponent<Pet>().ID)) {
			pet.gameObject.SetActiveRecursively(!hide);
		}
	}
	
	public void SetTenantPosition(TenantPosition pos) {
		position = pos;
		placePet();
	}
	
	public void Poke() {
		animation.Play("Poke");
	}
	
	/// <summary>
	/// Runs after Update, so the pet follows wherever the monster moved this frame.
	/// </summary>
	void LateUpdate() {
		placePet();
	}
	
	void placePet() {
		if (pet == null) return;
		pet.localPosition = transform.localPosition + (position == TenantPosition.FG ? petOffset : petEditOffset);
	}
}
