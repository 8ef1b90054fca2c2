using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Lets MenuManager.ShowPanel("Panel,goal=Method,key=value") call a method of the panel
/// with the parameters, e.g. "Inside House,goal=ShowCustomHouse,house_id=stage2".
/// </summary>
public class TriggerCustomGoal : MonoBehaviour {
	
	public void Trigger(Dictionary<string, string> parameters) {
		if (parameters.ContainsKey("goal")) {
			SendMessage(parameters["goal"], parameters, SendMessageOptions.DontRequireReceiver);
		}
	}
}
