using UnityEngine;

/// <summary>
/// Class for creating Pets
/// </summary>
public class Pet : MonoBehaviour {
	public BeanArrow	Arrow;
	public string		ID;
	public string		TenantID;
	
	/// <summary>
	/// Enables the arrow indicator function
	/// </summary>
	public void EnableArrow() {
		Arrow.beanType = BeanArrow.BeanType.PET;
		// The arrow is keyed by the tenant's ID, not the pet's ID.
		Arrow.ID = TenantID;
	}
}
