/*
 * Base menu whose close button, wired up in Start, goes back through FooterMenu.ins.GoBack.
 */
using UnityEngine;

public class BaseMenu : MonoBehaviour 
{
	
	public GameObject closeButton;
	public GameObject collide;
	
	public virtual void Start () {
		UIEventListener.Get(closeButton).onClick += delegate(GameObject go) {
			FooterMenu.ins.GoBack();
		};
	}

}
