using UnityEngine;

/// <summary>
/// One pinata on the pinata shelf: its picture and title, how many the user owns and what it costs.
/// </summary>
public class PinataRenderer : MonoBehaviour {
	
	public UILabel TitleText;
	
	private JSObject pinata;
	private GameObject image;
	
	public JSObject Pinata {
		get { return pinata; }
	}
	
	/// <summary>
	/// How many of this pinata the user owns.
	/// </summary>
	public int Count {
		get { return DataStorage.db["user_game_world_pinatas"][pinata.Get<string>("id")].Get<int>("quantity"); }
	}
	
	/// <summary>
	/// The count shown, raised at once on a purchase before the server answers.
	/// </summary>
	public int CachedCount {
		get;
		set;
	}
	
	/// <summary>
	/// The price in beanz and gold, empty when it cannot be bought.
	/// </summary>
	public string Price {
		get { return pinata.Get<bool>("can_buy") ? pinata.Get<int>("price") + " beanz / " + pinata.Get<int>("cost_zoom") + " gold" : string.Empty; }
	}
	
	public int SortOrder {
		get { return pinata.Get<int>("sort_value"); }
	}
	
	public void SetPinata(JSObject p) {
		pinata = p;
		name = "[Pinata] " + pinata.Get<string>("id");
		TitleText.text = pinata.Get<string>("title");
		CachedCount = Count;
	}
	
	public void SetPinataImage(GameObject img) {
		CleanUp();
		image = img;
		image.transform.parent = transform;
		image.transform.localPosition = Vector3.zero;
	}
	
	public void CleanUp() {
		if (image != null) Destroy(image);
		image = null;
	}
}
