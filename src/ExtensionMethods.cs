/*
 * Gives List<T> stack-style Push and Pop that work on the end of the list.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ExtensionMethods{
	/// <summary>
	/// The last element is removed and returned. On an empty list this throws
	/// ArgumentOutOfRangeException.
	/// </summary>
	public static T Pop<T>(this List<T> theList){
		T value = theList[ theList.Count - 1 ];
		theList.RemoveAt( theList.Count - 1 );
		return value;
	}
	
	public static void Push<T>(this List<T> theList, T item){
		theList.Add(item);
	}
}
