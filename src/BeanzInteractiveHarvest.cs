/*
 * Plays the harvest effect, turning a count of beanz into pooled NGUI buttons that are flung out
 * and then fly to a fixed header position. Play splits the count into trays of up to four and
 * takes one pooled bean per tray. _play runs the throw and, one second after landing, starts
 * _moveToBottom, which credits the tray's count to CurrencyHeader and returns the bean to the
 * pool. Pooled beans are inactive and named "-", while an active bean's name holds its count.
 * activeBeanz and activeValue track trays in flight and their total value, and header auto-update
 * stays off until the last tray arrives.
 */
using UnityEngine;
using UnityEngine.Internal;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class BeanzInteractiveHarvest : MonoBehaviour
{
	/// <summary>
	/// World-space end point of every bean's flight.
	/// </summary>
	private readonly Vector3 BEANZ_TARGET = new Vector3 ( 49, -93.37500f , 0f );
	public Transform beanzPrefab;
	private Queue<Transform> beanz;
	int activeBeanz;
	int activeValue;

#region Singleton Stuff
	
	static BeanzInteractiveHarvest ins;
	void Awake()
	{
		ins = this;
		beanz = new Queue<Transform>();
		// The pool is pre-filled with five beans and grows in Play when more are needed.
		for (int i = 0; i < 5; ++i) {
			MakeBean();
		}
		
		activeBeanz = 0;
		activeValue = 0;
	}
	
	void MakeBean()
	{
		UIButton bean = NGUITools.AddChild(this.gameObject, beanzPrefab.gameObject).GetComponent<UIButton>();
		// A tap cancels the bean's running flight and sends it straight to the target.
		UIEventListener.Get(bean.gameObject).onClick += ( go  ) => {
			bean.StopAllCoroutines();
			bean.StartCoroutine( _moveToBottom( bean.transform ) );
		};	
		
		_returnToQueue( bean.transform );
	}
#endregion
 
	/// <summary>
	/// Pushes the value still in flight into the header at once through UpdateManually, keeps the
	/// caller's AutoUpdate setting, and zeroes both counters.
	/// </summary>
	public static void Clean()
	{
		var au = CurrencyHeader.ins.AutoUpdate;
		CurrencyHeader.ins.AutoUpdate = false;
		CurrencyHeader.ins.UpdateManually( CurrencyHeader.ins.DisplayBeanz, CurrencyHeader.ins.DisplayZoom + ins.activeValue );
		CurrencyHeader.ins.AutoUpdate = au;
		ins.activeBeanz = 0;
		ins.activeValue = 0;
			
	}
		
		
	public static void Play(Vector3 start, int numBeanz, float ydiff, Transform p = null)
	{
		//Lets make sure we are actually playing some beanz
		if ( numBeanz < 1 )
		{
			return;
		}

        CurrencyHeader.ins.AutoUpdate = false;
		
		// Example: 10 beanz give ceil(2.5) = 3 trays holding 4, 4 and 2.
		int beanzTrays = Mathf.Max(1, Mathf.CeilToInt(numBeanz /4f));
		
		//	Make more beanz as needed
		while( ins.beanz.Count < beanzTrays )
		{
			ins.MakeBean();
		}
		
		//	Fling all the beanz
		for ( int i = 0; i < beanzTrays; ++i )
		{
			Transform t = ins.beanz.Dequeue();
			if ( p != null )
			{
				t.parent = p;
			}
			
			t.gameObject.SetActiveRecursively(true);
			UIButton uib = t.GetComponent<UIButton>();
			// Each tray starts 0.05 s after the one before it.
			uib.StartCoroutine( ins._play( t , start, ydiff , i * 0.05f ) );
			uib.StartCoroutine( ins.TintBean( uib ) );
			
			int beanzCount = (numBeanz >= 4 ) ? 4 : numBeanz;
			// _moveToBottom parses this name to learn how much the tray is worth.
			t.name = beanzCount.ToString();
			
			numBeanz -= (numBeanz >= 4 ) ? 4 : numBeanz;
			ins.activeValue += beanzCount;
		}
		ins.activeBeanz += beanzTrays;
	}
	
	
	
	
	IEnumerator _play( Transform bean, Vector3 start , float ydiff , float startDelay )
	{
		// The bean starts at the target's depth and almost invisibly small.
		start.z = BEANZ_TARGET.z;
		bean.transform.position = start;
		bean.transform.localScale = new Vector3 ( 0.01f , 0.01f , 0.01f );
		
		yield return new WaitForSeconds(startDelay);


		Vector3 startLocal = bean.transform.localPosition;
		
		float xrand  = (UnityEngine.Random.value - 0.5f) * 250f;
		float yrand  = UnityEngine.Random.value * 150f;
		//	Initial velocity
		Vector3 direction = new Vector3(xrand,250+yrand,0);


		// Runs at least one step per fixed update, growing the bean by 0.025 up to 0.75 and
		// applying gravity of 1500. It stops once the bean falls below its start height plus
		// ydiff.
		do
		{	

			//	Increment the size
			bean.localScale = Vector3.one  * Mathf.Min ( 0.75f, bean.localScale.x + 0.025f );
			//	Shift it
			bean.transform.localPosition += direction * Time.fixedDeltaTime;
			
			//	Apply gravity
			direction.y -= 1500 * Time.fixedDeltaTime;
			
			//	Wait till physics settle down
			yield return new WaitForFixedUpdate();
			
			
		}
		while( bean.transform.localPosition.y > startLocal.y + ydiff );

		UIButton button = bean.GetComponent<UIButton>();
		button.isEnabled = true;
		
		yield return new WaitForSeconds( 1 );
		bean.GetComponent<UIButton>().StartCoroutine( _moveToBottom( bean ) );
		
	}
	
	IEnumerator _moveToBottom( Transform bean )
	{

		UIButton button = bean.GetComponent<UIButton>();
		// Disabled so the bean cannot be tapped again mid-flight; unparented so it moves in world
		// space.
		button.isEnabled = false;
		bean.parent = null;
		
		yield return null;
		
		Vector3 start = bean.transform.position;

		float duration = 0.25f;
		float progress = 0;

		Vector3 tangent = Vector3.up * -25;
		
		// A 0.25 s Hermite curve with no starting tangent and a downward tangent at the target.
		while( progress < 1 )
		{
			bean.transform.position = CubicHermiteSpline( start, BEANZ_TARGET, Vector3.zero, tangent , progress );
			yield return null;
			progress += Time.deltaTime / duration;
		}

		int val;
		// Only beans carrying a numeric count credit the header.
		if (int.TryParse(bean.name, out val)) {
			
			activeValue -= val;
			CurrencyHeader.ins.AutoUpdate = false;
			// The last argument is true only when this is the final tray in flight.
			CurrencyHeader.ins.ManualAddCurrencies ( -1, val, activeBeanz == 1 );
			CurrencyHeader.ins.PlayGoldAnimation();
		}		
		
		_returnToQueue( bean );
		
		// The final arriving tray clears the counters and hands the header back to auto-update.
		if((--activeBeanz) <= 0) {
			activeBeanz = 0;
			activeValue = 0;
			CurrencyHeader.ins.AutoUpdate = true;
		}
	}
	
	
	
	void _returnToQueue( Transform bean )
	{
		bean.gameObject.SetActiveRecursively(false);
		bean.name = "-";
		bean.parent = transform;
		beanz.Enqueue( bean );
	}
	
	Vector3 CubicHermiteSpline( Vector3 p0, Vector3 p1, Vector3 m0, Vector3 m1 , float t )
	{
		// At t = 0 the result is p0 and at t = 1 it is p1.
		t = Mathf.Clamp01( t );
		return ( ( 2*t*t*t - 3*t*t + 1)	* p0 
					+ ( t*t*t - 2*t*t + t)		* m0 
					+ (-2*t*t*t + 3*t*t )		* p1
					+ ( t*t*t -   t*t)			* m1 );
	}
	
	IEnumerator TintBean( UIButton bean )
	{
		// Waits one frame and ends.
		yield return null;
		
	}
		
		
	
		
}
