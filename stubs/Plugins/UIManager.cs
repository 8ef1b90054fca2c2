// Stand-in for EZ GUI UIManager: the scene's input switch. While blockInput is set, or LockInput was
// called more often than UnlockInput, a tap does nothing (it answers UnityEngine.Host.TapBlocked).
// `instance` is the scene's UIManager; one is made when the scene has none.
using UnityEngine;

public class UIManager : MonoBehaviour {
	static UIManager s_Instance;

	public bool blockInput = false;

	int inputLockCount;

	static UIManager() {
		Host.TapBlocked = () => s_Instance != null && (s_Instance.blockInput || s_Instance.inputLockCount > 0);
	}

	public static UIManager instance {
		get {
			if (s_Instance == null) s_Instance = new GameObject("UIManager").AddComponent<UIManager>();
			return s_Instance;
		}
	}

	void Awake() {
		s_Instance = this;
	}

	public void LockInput() {
		++inputLockCount;
	}

	public void UnlockInput() {
		if (--inputLockCount < 0) inputLockCount = 0;
	}
}
