/*
 * A menu built on BaseMenu that holds its button and panel managers.
 */
using UnityEngine;

public class ReadingsMenu : BaseMenu {

	public UIButton launchBlueLoop;
	public UIPanelManager TrackerPanelManager;
	public UIPanelManager SmallThingsPanelManager;

	public override void Start () {
		base.Start();
	}
}
