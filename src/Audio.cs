using UnityEngine;

/// <summary>
/// Plays sounds and keeps the music and sound settings (PlayerPrefs "PlayMusic" / "PlaySound").
/// The music plays on the main camera's AudioSource.
/// </summary>
public static class Audio {
	
	public static void PlayAudio(AudioClip clip) {
		if (clip == null || PlayerPrefs.GetInt("PlaySound", 1) == 0) return;
		AudioSource.PlayClipAtPoint(clip, Vector3.zero);
	}
	
	public static void ToggleMusic(bool on) {
		PlayerPrefs.SetInt("PlayMusic", on ? 1 : 0);
		PlayerPrefs.Save();
		Camera.main.audio.mute = !on;
	}
	
	public static void ToggleSound(bool on) {
		PlayerPrefs.SetInt("PlaySound", on ? 1 : 0);
		PlayerPrefs.Save();
	}
}
