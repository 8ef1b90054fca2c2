/*
 * Recycles GameObjects by type, where a type is a prefab's name. GetObjectForType reuses a pooled
 * object or instantiates a new one. PoolObject deactivates an object and parks it under the pool
 * for reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectPool : MonoBehaviour {
	public static ObjectPool Ins;
	
	//the pooled types: an object's type is its prefab's name
	public GameObject[] objectPrefabs;
	
	List<GameObject>[] pooledObjects;
	
	void Awake(){
		Ins = this;
		pooledObjects = new List<GameObject>[objectPrefabs.Length];
		for(int i=0; i<objectPrefabs.Length; i++){
			pooledObjects[i] = new List<GameObject>();
		}
	}
	
	public GameObject GetObjectForType(string objectType){
		for(int i=0; i<objectPrefabs.Length; i++){
			if(objectPrefabs[i].name != objectType) continue;
			
			if(pooledObjects[i].Count > 0){
				GameObject pooledObject = pooledObjects[i].Pop();
				pooledObject.transform.parent = null;
				pooledObject.SetActiveRecursively(true);
				return pooledObject;
			}
			
			GameObject newObject = Instantiate(objectPrefabs[i]) as GameObject;
			// Instantiate adds "(Clone)" to the name, and resetting the name keeps the EndsWith
			// match in PoolObject working.
			newObject.name = objectPrefabs[i].name;
			return newObject;
		}
		// An unknown type gives null.
		return null;
	}
	
	public void PoolObject(GameObject obj){
		for(int i=0; i<objectPrefabs.Length; i++){
			//a grid may have put its order in front of the name
			if(!obj.name.EndsWith(objectPrefabs[i].name)) continue;
			
			obj.SetActiveRecursively(false);
			obj.transform.parent = transform;
			pooledObjects[i].Add(obj);
			return;
		}
	}
}
