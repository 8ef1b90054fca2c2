using UnityEngine;

/// <summary>
/// Plays a sound when its button is tapped.
/// </summary>
public class PlayButtonSound : MonoBehaviour {
	
	public AudioClip audioClip;
	
	void OnClick() {
		Audio.PlayAudio(audioClip);
	}
}
