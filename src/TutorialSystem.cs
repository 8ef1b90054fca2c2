using UnityEngine;

/// <summary>
/// The tutorial. Nothing in the game starts it, so isActive stays false;
/// Continue moves it on and tells everyone listening to onContinue.
/// </summary>
public class TutorialSystem {
	
	public delegate void ContinueDelegate();
	public static event ContinueDelegate onContinue;
	
	static private TutorialSystem _ins = new TutorialSystem();
	static public TutorialSystem ins {
		get { return _ins; }
	}
	
	public bool isActive {
		get;
		private set;
	}
	
	public void Continue() {
		if (onContinue != null) onContinue();
	}
}
