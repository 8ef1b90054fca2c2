/*
 * Central menu controller reached through the static Ins: it brings in UI panels by name, shows a
 * reusable message box or a world space dialog, and runs a loading spinner. Processor events drive
 * the spinner: a started process arms a delayed show, and the finish event hides it, which cancels
 * that show if it has not fired yet. Showing and hiding move the spinner's transform between the
 * position saved in Awake and an off-screen position. Messages open one frame after the request,
 * inside a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MenuManager : MonoBehaviour {
	public static MenuManager Ins;
    public Transform CurrencyHeader;				// Currency header on menus
    public Transform MessageBoxPrefab;				// Message Box to show messages
    public UIPanelManager PanelManager;				// Panel Manager for transition panel
	public Transform BottomMenu;
	public Transform GenericSpinner;				// Transition scene spinner
	
	private MessageBox messageBox;					// Message box on menus
	/// <summary>
	/// Delay in seconds passed to Invoke before ShowSpinner runs.
	/// </summary>
	private int showSpinnerAfterSeconds = 1;		// Show spinner after x seconds when pop up is transitioning
	/// <summary>
	/// Cleared by HideSpinner, so a delayed ShowSpinner that fires after all processes have
	/// finished does nothing.
	/// </summary>
	private bool showSpinner = false;				// true if showing spinner
	private Vector3 genericSpinnerPos;				// previous position of the generic spinner
	
	private void Awake() {
		Ins = this;
		if ( GenericSpinner != null ) {
			genericSpinnerPos = GenericSpinner.position;
			// The spinner's scene position is saved first, because hiding moves it away.
			HideSpinner();
		}
		else {
			AyLog.LogWarning( "Generic Spinner not assigned!" );
		}
		Processor.OnProcessStarted += startLoadingSpinner;
		Processor.OnAllProcessesFinished += endLoadingSpinner;
	}

	void OnApplicationPause( bool b ) {
		// Input is unblocked when the app is paused; the pinata count below runs on both pause and
		// resume, and waits for the database if it is not ready.
		if ( b ) UIManager.instance.blockInput = false;
		if (DataStorage.ready()){
			SmashPinataMenu.CountPinatas();
		}else{
			DataStorage.onDatabaseReady += delegate(){SmashPinataMenu.CountPinatas();};
		}
		// Outside offline builds the spinner is shown at once, bypassing the show flag, and it
		// stays until HideSpinner runs.
		if ( !Config.isOfflineBuild ) ForceShowSpinner();
	}

	private void OnDisable() {
		Processor.OnProcessStarted -= startLoadingSpinner;
		Processor.OnAllProcessesFinished -= endLoadingSpinner;
	}

	private void Start() {
		Harvest.Initialise();
		Camera.main.rect = BelvaviaUtil.GetCameraRect();
		CloseMessage();

		//Used to continue the adhered flow after you launch the game from Blueloop
		bool launchedFromBlueLoop = BelvaviaClient.launchedFromBlueLoop;
		// The flag is cleared right after it is read, so the popup is queued at most once each
		// time the flag is set.
		BelvaviaClient.launchedFromBlueLoop = false;
		
		if (Application.loadedLevelName == "smallthings_nav" && launchedFromBlueLoop) // bring up get started flow in stai
			BelvaviaClient.QueueAdheredPopup(true);
	}

	private void startLoadingSpinner() {
		showSpinner = true;
		// ShowSpinner runs after showSpinnerAfterSeconds and shows the spinner only if no
		// HideSpinner came in between.
		Invoke( "ShowSpinner", showSpinnerAfterSeconds );
	}

	private void endLoadingSpinner() {
		HideSpinner();
	}

	public void ForceShowSpinner() {
		if ( GenericSpinner != null ) {
			GenericSpinner.position = genericSpinnerPos;
		}
		else {
			AyLog.LogWarning( "Generic Spinner not assigned!" );
		}
	}

	public void ShowSpinner() {
		if ( showSpinner ) 
			ForceShowSpinner();
	}

	public void HideSpinner() {
		showSpinner = false;
		if ( GenericSpinner != null ) {
			GenericSpinner.position = BelvaviaUtil.NIRVANA;
		}
		else {
			AyLog.LogWarning( "Generic Spinner not assigned!" );
		}
	}

	public UIPanel GetPanel( string name ) {
		// Panel objects carry the "[Panel] " prefix, so "Shop" looks up "[Panel] Shop".
		return PanelManager.GetPanel( "[Panel] " + name );
	}

	public UIPanel GetCurrentPanel() {
		return PanelManager.CurrentPanel;
	}

	public void ShowPanel( string name, UITransitionPanel.TransitionCompleteDelegate onComplete = null ) {
		if ( string.IsNullOrEmpty( name ) ) return;
		
		// If the current panel's name contains the requested name, that panel is not brought in
		// again and onComplete runs at once with it.
		if ( PanelManager.CurrentPanel != null && PanelManager.CurrentPanel.name.Contains( name ) ){
			if ( onComplete != null ) onComplete(PanelManager.CurrentPanel);;
			return;
		}
		//Uses commas to delimits what should happen when the Panel is completed
		if ( name.Contains( "," ) ) {
			string[] split = name.Split(',');
			Dictionary<string, string> dict = new Dictionary<string, string>();
			if ( !split[ 0 ].Contains( "[Panel]" ) )
				split[ 0 ] = "[Panel] " + split[ 0 ];
			dict.Add( "panel", split[ 0 ] );
			foreach ( string s in split ) {
				if ( s.Contains( "=" ) ) {
					string[] kv = s.Split( '=' );
					// Only the text between the first and second "=" becomes the value; a repeated
					// key makes Dictionary.Add throw, and this loop runs before the try block.
					dict.Add( kv[ 0 ], kv[ 1 ] );
				}
			}
			try {
				// The completion delegate is attached before BringIn so it is in place when the
				// transition finishes.
				if ( onComplete != null ) PanelManager.GetPanel( dict[ "panel" ] ).AddTempStartCompleteDelegate( onComplete );
				PanelManager.BringIn( dict[ "panel" ], UIPanelManager.MENU_DIRECTION.Auto );
				PanelManager.GetPanel( dict[ "panel" ] ).GetComponent<TriggerCustomGoal>().Trigger( dict );
			}
			catch ( System.Exception e ) {
				AyLog.LogWarning( "Panelmanager was unable to bring in panel " + name + "\n" + e.Message );
			}
		}
		else {
			AyLog.Log( "Bring in " + name );
			//add panel prefix to name
			if ( !name.Contains( "[Panel]" ) )
				name = "[Panel] " + name;

			// This lookup is outside the try, so only failures inside BringIn are caught and
			// logged.
			if ( onComplete != null ) PanelManager.GetPanel( name ).AddTempStartCompleteDelegate( onComplete );
			//try to bring in the panel
			try {
				PanelManager.BringIn( name, UIPanelManager.MENU_DIRECTION.Auto );
			}
			catch ( System.Exception e ) {
				AyLog.LogWarning( "Panelmanager was unable to bring in panel " + name + "\n" + e.Message );
			}
		}
	}

	public void ShowMessage( string msg, bool hasCancelButton = true, MessageCallback closeCallback = null, string leftButtonText = "Okay",
							MessageCallback leftButtonCallback = null, string rightButtonText = "", MessageCallback rightButtonCallback = null, 
							string leftButtonStyle = "", string rightButtonStyle = "" ) {
		//Give some room to billboard
		StartCoroutine( showMessage( msg, hasCancelButton, closeCallback, leftButtonText, leftButtonCallback, rightButtonText, rightButtonCallback, leftButtonStyle, rightButtonStyle ) );
	}

	IEnumerator showMessage( string msg, bool hasCancelButton = true, MessageCallback closeCallback = null, string leftButtonText = "Okay",
							MessageCallback leftButtonCallback = null, string rightButtonText = "", MessageCallback rightButtonCallback = null, 
							string leftButtonStyle = "", string rightButtonStyle = "" ) {
		yield return null;
		// The box is created on first use, parented to this manager and reused for later messages.
		if ( messageBox == null ) {
			messageBox = ( Instantiate( MessageBoxPrefab ) as Transform ).GetComponent<MessageBox>();
			messageBox.transform.parent = transform;
		}
		messageBox.gameObject.SetActiveRecursively( true );
		// Placing it at local z -400 brings it back after CloseMessage has moved it to world
		// position 1000,1000,1000.
		messageBox.transform.localPosition = new Vector3( 0, 0, -400 );
		messageBox.SetMessage( msg, hasCancelButton, closeCallback, leftButtonText, leftButtonCallback, rightButtonText, rightButtonCallback, leftButtonStyle, rightButtonStyle );
	}
	
	//New message box in the world space
	public void ShowMessage( string message, string description, MessageCallback cb = null, bool hasCancelButton = false ) {
		StartCoroutine( showMessage( message, description, cb, hasCancelButton ) );
	}

	IEnumerator showMessage( string message, string description, MessageCallback cb, bool hasCancelButton = false ) {
		yield return null;
		GenericDialog.ins.BringIn();
		GenericDialog.ins.SetTitle( message );
		GenericDialog.ins.SetDescriptionAndImage( description, hasCancelButton:hasCancelButton );
		GenericDialog.ins.SetBeanz( -1 );
		GenericDialog.ins.SetTime( string.Empty );
		GenericDialog.ins.SetButtonText( "Okay", "Cancel" );
		// The caller's callback runs from the dialog's button callback; a null cb is allowed.
		GenericDialog.ins.AddButtonCallback( delegate() {
			if ( cb != null ) cb();
		});
	}

	public void CloseMessage() {
		// Hides the box by moving it far away instead of deactivating it; showMessage brings it
		// back.
		if ( messageBox ) messageBox.transform.position = new Vector3(1000, 1000, 1000 );
	}

	public void ShowBottomMenu() {}

	public void HideBottomMenu() {}

	public void DeselectBottomBar() {}

	public delegate void MessageCallback();
}
