using UnityEngine;

public class AySingleton<T> : MonoBehaviour where T : AySingleton<T> {
    static private T _instance;
	
	static public T instance {
		get {
			// On first access with no instance, creates a GameObject named "[TypeName]" and adds
			// the component.
			if (_instance == null)
			{
				//create the singleton gameObject
				var newGameObject = new GameObject ( '[' + typeof(T).ToString() +']');
				_instance = newGameObject.AddComponent<T>();
			}
			
			return _instance;
		}
	}
    
	static public void DestroyInstance() 
	{
		if (_instance!= null)
        {
			_instance.SingletonDestroy();
			// SingletonDestroy runs before the GameObject is destroyed.
			Destroy(_instance.gameObject);
			_instance = null;	
		}
 	}
	
	void Awake()  
	{
		if (_instance == null) 
		{
			_instance = this as T;
		}
		
		// A second instance destroys its whole GameObject, including any other components on it.
		if (_instance == this)
		{
			DontDestroyOnLoad(this);
			SingletonAwake();
		}
		else
		{
			Destroy(this.gameObject);
		}
 	}

    virtual protected void SingletonAwake()
    {
        //override here for user to set up the class singleton
    }

    virtual protected void SingletonDestroy()
    {
        //override here for user to tear down the class singleton
    }
}
