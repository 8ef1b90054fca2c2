/*
 * Lets a room prop be dragged horizontally within bounds and restores its saved placement.
 * refreshPos hides the prop, then reads bounds from the placeable data and x position, z order and
 * visibility from the user's record; SetConstrains sets the bounds and triggers it. Room starts a
 * drag through OnTouchStart. Update then moves the prop with the first touch, and on release it
 * ends the drag and notifies the floor menu's goal system.
 */
using System;
using UnityEngine;


/// <summary>
/// Both renderer and collider are switched together throughout, so a collider has to be present.
/// </summary>
[RequireComponent (typeof(BoxCollider))]
public class RoomProp : MonoBehaviour {

	public string ID;
	public Room.RoomLayer Layer = Room.RoomLayer.BG;
	/// <summary>
	/// x and y are the corner of the allowed area in local units, and width and height are its
	/// extent; bounds loaded from data have height 0, which pins y.
	/// </summary>
	public Rect Constrains;

	private bool dragging;
	/// <summary>
	/// The z position is built as the layer value minus this, so a BG prop (1) with offset 13 gets
	/// z = -12.
	/// </summary>
	private int offset;
	public int Offset{
		get{return offset;}
	}

	private JSObject prop;
	public JSObject Prop{
		get { return prop; }
	}

	private void Awake(){
		ID = transform.name;
	}

	/// <summary>
	/// The prop starts hidden and unclickable, and only a complete user record calls SetState, so a
	/// prop without saved placement stays invisible.
	/// </summary>
	private void refreshPos(){
		renderer.enabled=false;
		collider.enabled = false;
		if(DataStorage.db!=null && DataStorage.db["game_world_placeables"]!=null){
			prop = DataStorage.db["game_world_placeables"][ID];
			if(prop!=null && prop.Has("x_pos") && prop.Has("y_pos") && prop.Has("x_width")){
				Constrains = new Rect(prop.Get<float>("x_pos"), prop.Get<float>("y_pos"), prop.Get<float>("x_width"), 0f);
				if(DataStorage.db["user_game_world_placeables"][ID]!=null){
					JSObject o = DataStorage.db["user_game_world_placeables"][ID];
					if(o.Has("x_position") && o.Has ("z_order") && o.Has("enabled")){
						// Only x comes from the saved record; y and z keep their current values.
						transform.localPosition = new Vector3((float)o.Get<double>("x_position"), transform.localPosition.y, transform.localPosition.z);
						SetOffset(o.Get<int>("z_order"));
						SetState(o.Get<bool>("enabled"));
						AyLog.LogWarning(o.Get<bool>("enabled"));
					}
				}
			}

		}
	}
	private void OnDrawGizmosSelected(){
		// Runs only while the editor is not playing, and snaps the prop into its bounds so the
		// scene view shows the clamped position.
		if(!Application.isPlaying){
			constrainObject();
			Vector3 origin = transform.parent.position;
			
			Gizmos.color = Color.green;
			Gizmos.DrawLine(origin+new Vector3(Constrains.x, Constrains.y), origin+new Vector3((Constrains.x+Constrains.width), Constrains.y));
			Gizmos.DrawLine(origin+new Vector3(Constrains.x, Constrains.y+Constrains.height), origin+new Vector3((Constrains.x+Constrains.width), Constrains.y+Constrains.height));
			Gizmos.DrawLine(origin+new Vector3(Constrains.x, Constrains.y), origin+new Vector3((Constrains.x), Constrains.y+Constrains.height));
			Gizmos.DrawLine(origin+new Vector3(Constrains.x+Constrains.width, Constrains.y), origin+new Vector3((Constrains.x+Constrains.width), Constrains.y+Constrains.height));
		}
	}

	private void constrainObject(){
		// An all-zero rect counts as unset, and the current position becomes a zero-size area that
		// pins the prop where it stands.
		if(Constrains==new Rect(0f, 0f, 0f, 0f)){
			Constrains = new Rect(transform.localPosition.x, transform.localPosition.y, 0f, 0f);
		}	
		//height has to at least 0....otherwise min is higher than max and we explode :)
		Constrains.height = Mathf.Clamp(Constrains.height, 0f, Single.PositiveInfinity);
		Constrains.width = Mathf.Clamp(Constrains.width, 0f, Single.PositiveInfinity);//same as above
		// Example: bounds (100, -50, 200, 0) clamp x into 100..300 and y to exactly -50.
		transform.localPosition = new Vector3(Mathf.Clamp(transform.localPosition.x, Constrains.x, Constrains.width+Constrains.x), Mathf.Clamp(transform.localPosition.y, Constrains.y, Constrains.height+Constrains.y), 
						     (float)Layer-offset);
	}

	public void SetConstrains(float posX, float posY, float width){
		Constrains = new Rect(posX, posY, width, 0f);
		refreshPos();
	}

	public void SetState(bool visible){
		renderer.enabled = visible;
		collider.enabled = visible;
	}

	public void ToggleState(){
		renderer.enabled=!renderer.enabled;	
		collider.enabled=!collider.enabled;
	}

	public void SetOffset(int o){
	}

	private void Update(){
		if(Input.touchCount>0){
			switch(Input.touches[0].phase){
			// Every prop reads the first touch, so only the one marked dragging moves, but any
			// ending touch clears dragging on all of them.
			case TouchPhase.Moved:  if(dragging) OnTouchMove(Input.touches[0]);break;
			case TouchPhase.Ended:
			case TouchPhase.Canceled:
				OnTouchEnd(Input.touches[0]);
				break;
			}
		} 
	}

	public void OnTouchStart(Touch t){
		dragging = true;
	}

	private void OnTouchMove(Touch t){
		// An orthographic camera spans 2 × orthographicSize world units over Screen.height pixels.
		// With size 384 on a 768-pixel screen, a 10-pixel swipe moves the prop 10 × 2 × 0.5 = 10
		// units.
		transform.position+=new Vector3(t.deltaPosition.x*2f, 0f)*(Camera.main.orthographicSize/Screen.height);
		constrainObject ();
	}

	private void OnTouchEnd(Touch t){
		// Only a prop that was actually being dragged triggers the goal check.
		if (dragging) {
			FloorMenu.ins.TriggerGoalSystem ();
		}
		dragging = false;

	}

	public void SetBeanArrow(Transform beanArrow){
		beanArrow.GetComponent<BeanArrow>().ID = ID;
	}

	/// <summary>
	/// While a tutorial is active, the prop gets its own UIPanel and is moved forward to z -370
	/// until the tutorial continues.
	/// </summary>
	public void BringToFront(){
		if(TutorialSystem.ins.isActive){
			TutorialSystem.onContinue += ResetPos;
			gameObject.AddComponent<UIPanel>();
			oldPos = transform.localPosition;
			transform.localPosition = new Vector3(oldPos.x, oldPos.y, -370f);
		}
	}

	private Vector3 oldPos;
	/// <summary>
	/// Removes the added panel, unsubscribes, and restores the position stored by BringToFront.
	/// </summary>
	private void ResetPos(){
		Destroy(gameObject.GetComponent<UIPanel>());
		TutorialSystem.onContinue -= ResetPos;

		transform.localPosition = oldPos;
	}
}
