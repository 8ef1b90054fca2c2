/*
 * Shows a shelf of pinatas for one stage in a scroll list, with a bottom tab bar that follows the
 * scroll position and a top tab bar for switching stages, and sends purchase requests for the
 * selected pinata. Entering the panel runs init, which picks the last completed stage and starts
 * restockShelf. restockShelf builds the renderers, requests the stage's image bundle and restarts
 * the updateTabBar polling loop. updateTabBar decides which pinata is current, and BuyPinata buys
 * that one. Leaving the panel runs cleanUp, which stops every coroutine and unhooks the stage
 * switch handler.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuyPinataMenu : MonoBehaviour {
	public Transform PinataPrefab;				// For naively cloning pinata
	public UIScrollList PinataScrollList; 		// Contains a list of Pinata
	public LabelStroke TextAmount;				// Gives the amount of Pinata available on the selected
	public UIButton ButtonBuy;
	public UIButton ButtonGift;
	public BottomTabBar TabBar;					// Tab bar to show which item is being selected
	public UIStateToggleBtn ToggleCurrency;		// Toggle button to fix the currency type
	public TopTabbar TabBarTop;					// Tab bar to change the category of Pinata to show
	public PinataZwagBox ZwagBox;				// On top Zwag Box to show price and some stuff

	private AssetBundle bundle;					// Image bundle for displaying the Pinatas
	private BottomTabBar tabBar;
	private List<PinataRenderer> pinataList = new List<PinataRenderer>();	// Actual Pinatas on Menu
	private string currentStage = "stage1";
	/// <summary>
	/// Guard that stops a second updateTabBar loop from starting; it must be cleared before
	/// StopAllCoroutines kills a running loop, or the next loop would exit at once.
	/// </summary>
	private bool tabBarRoutine;
	/// <summary>
	/// Makes the next updateTabBar tick refresh statuses and selection even while the list is
	/// scrolling.
	/// </summary>
	private bool forceUpdateTab;
	private JSObject currentPinata;				// current Pinata on Selection
	/// <summary>
	/// Index into pinataList of the selected pinata, used to raise its CachedCount when buying.
	/// </summary>
	private int currentPinataIndex;
	
	private void Awake() {
		// The shelf is built only after the enter transition completes, and it is torn down as
		// soon as the exit starts.
		GetComponent<UITransitionPanel>().AddEnterCompletedDelegate( init );
		GetComponent<UITransitionPanel>().AddExitStartDelegate( cleanUp );
	}

	private void cleanUp() {
		PinataScrollList.ClearList( true );
		ZwagBox.Hide();
		AySingleton<MMAssetBundleLoader>.instance.CancelAll();
		foreach ( PinataRenderer p in pinataList ) {
			p.CleanUp();
		}
		tabBarRoutine = false;
		// Matches the += in init, so repeated panel entries do not stack switchStage handlers.
		TabBarTop.onClick -= switchStage;
		StopAllCoroutines();
	}

	private void init( UIPanel pnbase ) {
		AySingleton<MMAssetBundleLoader>.instance.CancelAll();
		TabBarTop.onClick += switchStage;

		JSObject stagesJS = DataStorage.db[ "game_world_stages" ];
		List<JSObject> stages = new List<JSObject>();
		foreach ( string key in stagesJS.GetKeys() )
			stages.Add( stagesJS[ key ] );

		// Stages are ordered by comparing their id strings, and tab i stands for the i-th stage in
		// that order.
		stages.Sort( ( JSObject o1, JSObject o2 ) => { return o1.Get<string>( "id" ).CompareTo( o2.Get<string>( "id" ) ); } );
		TabBarTop.Clear();
		int curStageIndex = 0;
		for( int i = 0; i < stages.Count; i++ ) {
			TabBarTop.AddTab("Aisle " + (i+1));
			string progress = DataStorage.db[ "user_game_world_stages" ][ stages[i].Get<string>( "id" ) ].Get<string>( "progress" );
			// Tab status 1 marks a completed or unlocked stage and 0 anything else; the last
			// completed stage is then set to 2. For example, progress completed, completed,
			// unlocked ends as 1, 2, 1 with curStageIndex 1.
			TabBarTop.UpdateInfo(i, ( progress == "completed" || progress == "unlocked" ) ? 1 : 0 );
			if ( progress == "completed" )
				curStageIndex = i;
		}
		TabBarTop.UpdateInfo(curStageIndex, 2 );

		// Tab index i maps to the stage name "stage" + (i+1), so index 1 gives "stage2"; with no
		// completed stage it stays "stage1".
		currentStage = "stage" + (curStageIndex + 1);

		StartCoroutine( restockShelf() );
	}

	private IEnumerator setPinataImages() {
		if ( bundle == null )
			yield break;
		// Prefab names are "pinata_" plus the stage name, such as "pinata_stage2", and each
		// renderer gets its own instance.
		GameObject prefab = bundle.Load( "pinata_" + currentStage ) as GameObject;
		if ( prefab == null ) {
			AyLog.LogWarning( "Pinata stage " + currentStage + " does not exist or stage is not active anymore!" );
			yield break;
		}
		foreach ( PinataRenderer pinata in pinataList ) {
			pinata.SetPinataImage( ( Instantiate( prefab ) ) as GameObject );
		}
		yield return null;
	}

	private void purchasedPinata( string response, JSObject data ) {
		if ( data.Has( "error" ) ) {
			MenuManager.Ins.ShowMessage( data[ "error" ].Get<string>( "message" ), true, null, "Okay" );
			// On a server error every CachedCount is reset to Count, which undoes the early
			// increment made in BuyPinata.
			for ( int i = 0; i < pinataList.Count; i++)
				pinataList[ i ].CachedCount = pinataList[ i ].Count;
		}
		// Forces the next updateTabBar tick to redraw statuses and the amount label.
		forceUpdateTab = true;
	}

	public void BuyPinata() {
		if ( currentPinata == null ) return;
		int curBeanz = DataStorage.db[ "currencies" ][ "Beanz" ].Get<int>( "balance" );
		int curZoom = DataStorage.db[ "currencies" ][ "Zoom" ].Get<int>( "balance" );
		int pinPriceBeanz = currentPinata.Get<int>( "price" );
		int pinPriceZoom = currentPinata.Get<int>( "cost_zoom" );
		if ( ToggleCurrency.StateName == "Beanz" ) {
			// Checks the balance of the currency the toggle shows; any state other than "Beanz" is
			// treated as Zoom.
			if ( curBeanz == 0 || curBeanz < pinPriceBeanz ) {
				MenuManager.Ins.ShowMessage( LDB.Text( "NotEnoughBeanz" ), true, null, "Okay", null );
				return;
			}
		}
		else {
			if ( curZoom == 0 || curZoom < pinPriceZoom ) {
				MenuManager.Ins.ShowMessage( LDB.Text( "NotEnoughZoom" ), true, null, "Okay", null );
				return;
			}
		}	
		Request req = new Request( "buy_pinata" );
		req.Add( "pinata_id", currentPinata.Get<string>( "id" ) );
		req.Add( "qty", "1" );
		// bool.ToString gives "True" or "False", so the value is lowered to "true" or "false".
		req.Add( "zoom", ( ToggleCurrency.StateName == "Zoom" ).ToString().ToLower() );
		// The shown count is raised before the server replies; purchasedPinata reverts it if the
		// server returns an error.
		TextAmount.text = ( ++pinataList[ currentPinataIndex ].CachedCount ).ToString();
		JSONClient.SendRequest( req, new Callback( purchasedPinata ) );
	}

	private IEnumerator updateTabBar() {
		if ( tabBarRoutine ) yield break;
		int lastIndex = -1;
		tabBarRoutine = true;
		// Repeats every 0.2 seconds for as long as the current tab bar object exists; when
		// restockShelf destroys it, the loop ends.
		while ( tabBar ) {
			if ( PinataScrollList.isScrolling )
				ZwagBox.Hide();
			// While scrolling, only the price box is hidden; statuses and selection are recomputed
			// once the list rests or a refresh is forced.
			if ( !PinataScrollList.isScrolling || forceUpdateTab ) {
				forceUpdateTab = false;
				lastIndex = PinataScrollList.nearestItemIndex;
				int status = 0;
				int selectedStatus = 0;
				for ( int i = 0; i < PinataScrollList.Count; i++ ) {
					// Status 2 marks a pinata with Count above 0 and status 1 one with none.
					status = pinataList[ i ].Count > 0 ? 2 : 1;
					if ( i == lastIndex ) {
						if ( pinataList[ i ].Price != string.Empty ) {
							ZwagBox.Show( pinataList[ i ].Price );
						}
						else {
							ZwagBox.Hide();
						}
						selectedStatus = status;
						currentPinata = pinataList[ i ].Pinata;
						TextAmount.text = pinataList[ i ].CachedCount.ToString();
						currentPinataIndex = i;
					}
					tabBar.SetTab( i, status, false );
				}
				tabBar.SetTab( lastIndex, selectedStatus, true );
			}
			// Runs on every tick, scrolling or not, so the highlight follows the nearest item; -1
			// is passed as the status here.
			tabBar.SetTab( PinataScrollList.nearestItemIndex, -1, true );
			yield return new WaitForSeconds( 0.2f );
		}
		tabBarRoutine = false;
	}

	private void switchStage( int id ) {
		// Cleared before stopping coroutines so that the new updateTabBar started by restockShelf
		// passes its guard.
		tabBarRoutine = false;
		StopAllCoroutines();
		currentStage = "stage" + ( id+1 );
		ZwagBox.Hide();
		StartCoroutine( restockShelf() );
	}

	private IEnumerator restockShelf() {
		// Waits 0.3 seconds before clearing the old shelf.
		yield return new WaitForSeconds( 0.3f );
		pinataList.Clear();
		PinataScrollList.ClearList( true );
		AySingleton<MMAssetBundleLoader>.instance.CancelAll();
		JSObject pinataSet = DataStorage.db[ "game_world_pinatas" ];
		foreach ( string key in pinataSet.GetKeys() ) {
			// Keeps only object entries for the current stage and leaves out the gift_of_the_day
			// entry; one frame is yielded for each pinata built.
			if ( pinataSet[ key ] is JSObject && pinataSet[ key ].Get<string>( "stage_id" ) == currentStage && pinataSet[ key ].Get<string>( "id" ) != "gift_of_the_day" ) {
				Transform pinata = ( Instantiate( PinataPrefab ) ) as Transform;
				PinataRenderer pr = pinata.GetComponent<PinataRenderer>();
				pr.SetPinata( pinataSet[ key ] );
				pinataList.Add( pr );
				yield return null;
			}
		}
	
		if ( pinataList.Count > 0 ) {
			// Sorting by SortOrder before adding keeps the scroll list index, tab index and
			// pinataList index the same.
			pinataList.Sort( ( PinataRenderer p1, PinataRenderer p2 ) => { return p1.SortOrder.CompareTo( p2.SortOrder ); } );
		}
		foreach ( PinataRenderer p in pinataList )
			PinataScrollList.AddItem( p.gameObject );

		AssetBundleLoader<MMAssetBundleLoader.AssetType, MMAssetBundleLoader>.Callback cb = delegate( AssetBundle ab, MMAssetBundleLoader.AssetType type, string id ) {
			bundle = ab;
			// The image coroutine starts only if this component is enabled when the bundle
			// arrives.
			if ( enabled ) StartCoroutine( setPinataImages() );
		};
		AySingleton<MMAssetBundleLoader>.instance.GetBundle( MMAssetBundleLoader.AssetType.PINATA_SHELF, currentStage, cb, false );

		// A tab bar from an earlier restock is destroyed, which also ends its updateTabBar loop.
		if ( tabBar ) Destroy( tabBar.gameObject );
		tabBar = ( Instantiate( TabBar ) ) as BottomTabBar;
		// The tab bar is placed 5 units below the prefab position, parented to this panel, and
		// given one tab for each pinata.
		tabBar.transform.position += new Vector3( 0, -5f, 0 );
		tabBar.transform.parent = transform;
		tabBar.CreateTabBar( pinataList.Count );
		forceUpdateTab = true;
		StartCoroutine( updateTabBar() );
		yield return null;
	}
}
