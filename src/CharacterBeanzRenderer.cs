/*
 * Manages popup timer labels that show for ten seconds and then hide. A static list of live
 * instances, filled in Start and emptied in OnDestroy, lets HideAll close every popup at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterBeanzRenderer : MonoBehaviour
{
	public UILabel		Time;
	public UISprite	Background;
	
	void Start()
	{
		list.Add(this);
		Hide();
	}
	
	void OnDestroy()
	{
		list.Remove(this);
	}
	
	static List<CharacterBeanzRenderer> list = new List<CharacterBeanzRenderer>();	  
	
#region Visibility	
	public static void HideAll()
	{
		foreach(CharacterBeanzRenderer item in list)
		{
			item.Hide();
		}
	}
	
	public void Show()
	{
		// Cancelling first means a repeated Show restarts the ten-second window.
		CancelInvoke("Hide");
		
		_show(true);
		
		Invoke("Hide",10);
	}

	public void Hide()
	{
		CancelInvoke("Hide");
		_show(false);
	}
	
	void _show( bool showing )
	{
		Time.enabled = showing;
		Background.enabled = showing;
	}
#endregion
	
	public void SetTime( string timeString )
	{
		// Any exception from setting the text is logged as a warning and ignored.
		try{
			Time.text = timeString;
		} 
		catch
		{
			AyLog.LogWarning( "Beanz Renderer does not exist anymore!" );
			return;
		}
	}
}
