/*
 * Shows the player's Beanz and Zoom balances in two labels and animates them toward new values.
 * New balances come from DataStorage through the currency update event and the database ready
 * event, or from callers through UpdateManually, ManualAddCurrencies and Refresh. Each path sets a
 * target and starts AnimateCurrency, which counts the label text toward it. The labels themselves
 * hold the shown value, which DisplayBeanz and DisplayZoom read back.
 */
using UnityEngine;
using System.Collections;

public class CurrencyHeader : MonoBehaviour {
	/// <summary>
	/// Set in Awake, so it points to the most recently awakened header.
	/// </summary>
	public static CurrencyHeader ins;			// In-game instance
	[HideInInspector]
	public bool AutoUpdate = true;
	public UILabel TextBeanz;					// Beanz amount text
	public UILabel TextZoom;					// Zoom amount text
	public ParticleSystem BeanzEmitter;			// Beanz emitter
	public ParticleSystem GoldEmitter;			// Gold emitter
	
	private int targetBeanz;
	private int targetZoom;
	private DataStorage.UpdateDatabase onUpdateCurrency;

	public int DisplayBeanz {
		get { return GetDisplayCurrency( TextBeanz ); }
	}
	public int DisplayZoom {
		get { return GetDisplayCurrency( TextZoom ); }
	}

	/// <summary>
	/// Reads the number back from the label; text that does not parse counts as 0.
	/// </summary>
	private int GetDisplayCurrency( UILabel text ) {
		int value;
		if ( !int.TryParse( text.text, out value ) ) value = 0;
		return value;
	}

	void Awake() {
		ins = this;
	}

	void Start() {
		// Kept in a field so the same delegate can be removed in OnDisable and OnApplicationQuit.
		onUpdateCurrency = delegate {
			updateCurrency( true );
		};

		//hook event to updateCurrency event
		DataStorage.onUpdateCurrency += onUpdateCurrency;

		//get amounts from DataStorage
		if ( DataStorage.ready() )
			updateCurrency( false );
		else
			DataStorage.onDatabaseReady += delegate() { updateCurrency( true ); };
	}

	public void PlayBeanzAnimation() {
		BeanzEmitter.Play();
	}

	public void PlayGoldAnimation() {
		GoldEmitter.Play();
	}

	void OnApplicationQuit() {
		DataStorage.onUpdateCurrency -= onUpdateCurrency;
	}

	void OnEnable() {
		DataStorage.onUpdateCurrency += onUpdateCurrency;	//hooked again after OnDisable (before Start it is still null: Start hooks it)
	}

	void OnDisable() {
		DataStorage.onUpdateCurrency -= onUpdateCurrency;
	}

    public void UpdateManually(int newBeanz = -1, int newZoom = -1)
    {
        // Stops both animations, so a currency passed as -1 stays at the value it showed at this
        // moment.
        StopAllCoroutines();

        var beanzDisplay = DisplayBeanz;
        var zoomDisplay = DisplayZoom;

        if (newBeanz >= 0)
        {
            targetBeanz = newBeanz;
            StartCoroutine(AnimateCurrency(beanzDisplay, targetBeanz, TextBeanz));
        }

        if (newZoom >= 0)
        {
            targetZoom = newZoom;
            StartCoroutine(AnimateCurrency(zoomDisplay, targetZoom, TextZoom));
        }
    }
	
	//used to animate beanz on the fly from outside
	public void ManualAddCurrencies(int addBeanz = -1, int addZoom = -1, bool stopCoroutines = true) {
		// With stopCoroutines false, an animation already running on the same label keeps going
		// next to the new one.
		if ( stopCoroutines ) StopAllCoroutines();
        if (addBeanz >= 0)
        {
            // Adds to the larger of the pending target and the shown value, so two quick adds of
            // 20 starting from 100 end at 140, not 120.
            targetBeanz = Mathf.Max( targetBeanz, DisplayBeanz );
            targetBeanz += addBeanz;
            StartCoroutine(AnimateCurrency(DisplayBeanz, targetBeanz, TextBeanz));
        }

        if (addZoom >= 0)
        {
			targetZoom = Mathf.Max( targetZoom, DisplayZoom );
			targetZoom += addZoom;
			StartCoroutine(AnimateCurrency(DisplayZoom, targetZoom, TextZoom));
        }
    }
	
	//force update animated currency (also called from event onUpdateCurrency)
	public void Refresh( bool animate = true ) {
		updateCurrency( animate );
	}

	//called by event onUpdateCurrency
    private void updateCurrency( bool animate )
    {
        if (DataStorage.db == null || !AutoUpdate)
            return;

		int oldBeanz = 0;
		int oldZoom = 0;
		int.TryParse( TextBeanz.text, out oldBeanz );
		int.TryParse( TextZoom.text, out oldZoom );

		targetBeanz = DataStorage.db[ "currencies" ][ "Beanz" ].Get<int>( "balance" );
		targetZoom = DataStorage.db[ "currencies" ][ "Zoom" ].Get<int>( "balance" );

		// Any running animation is stopped and restarted from the label's current number.
		StopAllCoroutines();
		if ( animate ) {
			StartCoroutine( AnimateCurrency( oldBeanz, targetBeanz, TextBeanz ) );
			StartCoroutine( AnimateCurrency( oldZoom, targetZoom, TextZoom ) );
		}
		else {
			TextBeanz.text = targetBeanz.ToString();
			TextZoom.text = targetZoom.ToString();
		}
    }

    //change the current visual value of the text label over time
   private IEnumerator AnimateCurrency(int display, int target, UILabel text)
    {
		if ( target == display )
			yield break;
		
		float progress = 0f;
        while (progress <= 1f)
        {
            // The current shown value is fed back in as the SmoothStep start and the int cast
            // truncates; going from 0 toward 100 at progress 0.5 gives 50.
            display = (int)Mathf.SmoothStep(display, target, progress);
			yield return null;
			// Progress grows by twice the frame time, so the loop ends after about half a second.
			progress += Time.deltaTime * 2;
			display = Mathf.Min( display, target );
            text.text = display.ToString();
        }
		// Ends on the exact target, whatever value the truncation left.
		text.text = target.ToString();
    }
}
