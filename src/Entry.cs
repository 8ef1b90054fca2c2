/*
 * Drives the panel for one glucose log entry, switching its title, header buttons, action button
 * and field editability between new, past new, view and edit modes. Each Setup method first calls
 * Init, which clears every click listener, and then assigns the handlers for that mode. Saving
 * copies the field values into CurrentLog and stores it through LogHistory. Two chained Invoke
 * delays then relabel the button and dismiss the panel. UseNormalTransition, set by each mode,
 * decides whether Dismiss uses the manager's automatic direction or the CenterToRight slide.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(UITransitionPanel))]
public class Entry: MonoBehaviour {
	
	/// <summary>
	/// The off-screen positions sit 640 units either side of center, and all three share Z_POS, so
	/// the panel moves only along x.
	/// </summary>
	readonly static Vector3 OFF_SCREEN_LEFT = new Vector3(-640f, 0f, Z_POS);
	readonly static Vector3 OFF_SCREEN_RIGHT = new Vector3(640f, 0f, Z_POS);
	readonly static Vector3 CENTER_OF_SCREEN = new Vector3(0f, 0f, Z_POS);
	
	/// <summary>
	/// Dismiss uses this when UseNormalTransition is false, sliding the panel from center out to
	/// the right.
	/// </summary>
	public readonly static UITransitionPanel.Transition CenterToRight = new UITransitionPanel.Transition(UIPanelManager.SHOW_MODE.DismissBack, CENTER_OF_SCREEN, OFF_SCREEN_RIGHT, SAVE_DELAY);
	/// <summary>
	/// The reverse slide, bringing the panel in from the right to center.
	/// </summary>
	public readonly static UITransitionPanel.Transition RightToCenter = new UITransitionPanel.Transition(UIPanelManager.SHOW_MODE.BringInForward, OFF_SCREEN_RIGHT, CENTER_OF_SCREEN, SAVE_DELAY);

	public UIPanelManager PanelManager;
	public LogScreenTitle TitleBar;
	public GlucoseField Glucose;
	public MealTagField MealTime;
	public TimeField Time;
	public NoteField Note;
	public GenericButton ActionButton;

	/// <summary>
	/// The log shown by the fields. SetLog replaces it, and SaveEntry and SetTime write back into
	/// it.
	/// </summary>
	[HideInInspector]
	public Log CurrentLog;
	
	const string BACK_BUTTON_SPRITE_NAME = "back_button";
	const string CLOSE_BUTTON_SPRITE_NAME = "close_button";
	const string DELETE_BUTTON_SPRITE_NAME = "delete_entry_button";
	
	/// <summary>
	/// These are the seconds from saving to the saved label, and from that label to the dismissal.
	/// </summary>
	const float SAVE_DELAY = 0.2f;
	const float OUT_TRANS_DELAY = 0.5f;
	const float Z_POS = -300f;
	
	UITransitionPanel Panel;
	Vector3 oldGlucosePosition;

	/// <summary>
	/// True only in new entry mode; it chooses between automatic and CenterToRight dismissal.
	/// </summary>
	private bool UseNormalTransition = true;

	void Awake(){
		Panel = GetComponent<UITransitionPanel>();
		// Each time the panel starts to enter, it is reset to a blank log dated now, with the meal
		// tag chosen from the current hour, and put into new entry mode. SetLog must come first
		// because SetTime writes into CurrentLog.
		Panel.AddEnterStartDelegate(delegate{
			SetLog( new Log(), true );
			SetTime( DateTime.Now, true );
			SetupNewEntry();
		});
	}
	
	void Init(){
		ResetListeners();
		ActionButton.isEnabled = true;
	}
	
	/// <summary>
	/// Loads a log into the fields. With UseSampleHour, the time shown is the log's day at the
	/// tag's sample hour, with zero minutes and seconds, instead of the stored time.
	/// </summary>
	public void SetLog(Log log, bool UseSampleHour=false){
		CurrentLog = log;
		Glucose.Value = CurrentLog.Glucose;
		MealTime.selection = CurrentLog.Tag;
		Note.text = CurrentLog.Note;
		int SampleHour = Log.GetSampleHourForTag(CurrentLog.Tag);
		if(UseSampleHour) SetTime( new DateTime(CurrentLog.Date.Year, CurrentLog.Date.Month, CurrentLog.Date.Day, SampleHour, 0, 0), false );
		else SetTime( CurrentLog.Date, false );
	}
	
	/// <summary>
	/// Asks for confirmation first. DeleteEntry runs only through the dialog's confirm callback.
	/// </summary>
	public void OnDeleteEntryPressed(GameObject go){
		MenuManager.Ins.ShowMessage(LDB.Text("DeleteEntryDialogTitle"), LDB.Text("DeleteEntryDialogText"), DeleteEntry, true);
	}
	
	/// <summary>
	/// Returns false and changes nothing when either field fails validation, and that check itself
	/// shows the error dialog. Otherwise listeners are cleared and the button disabled before
	/// storing, so a second tap cannot save twice. isNewLog picks between adding and updating in
	/// LogHistory.
	/// </summary>
	public bool SaveEntry(bool isNewLog = true){
		if(!Glucose.IsValid() || !MealTime.IsValid()) return false;
		
		ResetListeners();
		ActionButton.Label.text = LDB.Text("EntrySaving");
		ActionButton.isEnabled = false;
		
		CurrentLog.Glucose = Glucose.Value;
		CurrentLog.Tag = MealTime.selection;
		CurrentLog.Note = Note.text;
		// TimeOfEntry records when the save happened, in UTC. Date holds the time chosen in the
		// time field.
		CurrentLog.TimeOfEntry = DateTime.UtcNow;
		CurrentLog.Date = Time.Dt;
		
		if(isNewLog) LogHistory.AddLog(CurrentLog);
		else LogHistory.UpdateLog(CurrentLog);
		
		// OnSaveCompleted relabels the button and then schedules Dismiss, so the panel closes
		// SAVE_DELAY plus OUT_TRANS_DELAY, 0.7 seconds, after saving.
		Invoke("OnSaveCompleted", SAVE_DELAY);

		JSObject analyticsObj = new JSObject();

		analyticsObj.Set("mealTag", CurrentLog.Tag);
		var dt = CurrentLog.Date.ToUniversalTime();
		var dtKind = dt.Kind;
		// The entry date is sent as a UTC string followed by its DateTimeKind in upper case.
		analyticsObj.Set("entryDate", dt.ToString() + " " + (dtKind == DateTimeKind.Local ? TimeZone.CurrentTimeZone.ToString() : dtKind.ToString()).ToUpper());
		ZALBELIXAnalytics.SubmitAnalytic(ZALBELIXAnalytics.AnalyticAction.TRACKING, ZALBELIXAnalytics.AnalyticType.BLOOD_GLUCOSE, CurrentLog.Glucose, analyticsObj);

		return true;
	}
	
	/// <summary>
	/// Keeps CurrentLog.Date and the time field in step. With updateMealTime the meal tag is
	/// reselected from the hour; for example, a time of 13:20 passes hour 13 to
	/// Log.GetSampleTagForHour.
	/// </summary>
	public void SetTime(DateTime date, bool updateMealTime=false){
		CurrentLog.Date = date;
		Time.SetTime(date);
		if(updateMealTime) MealTime.selection = Log.GetSampleTagForHour(date.Hour);
	}
	
	/// <summary>
	/// Listeners are cleared and the panel dismissed before the log is removed from LogHistory.
	/// </summary>
	public void DeleteEntry(){
		ResetListeners();
		Dismiss();
		LogHistory.DeleteLog(CurrentLog);
	}
	
	void ResetListeners(){
		// Removing OnEnterCompleted here keeps repeated SetupNewEntry calls from stacking it. The
		// lines below clear the action button and both header handlers, so each mode starts from
		// none.
		Panel.RemoveEnterCompleteDelegate(OnEnterCompleted);
		UIEventListener.Get(ActionButton.gameObject).onClick = null;
		UIEventListener.Get(TitleBar.TopLeftButton.gameObject).onClick = null;
		UIEventListener.Get(TitleBar.TopRightButton.gameObject).onClick = null;
	}
	
	/// <summary>
	/// An empty sprite name hides that header button, so callers pass string.Empty for a side that
	/// should not show.
	/// </summary>
	void SetHeaderButtonIcons(string leftSpriteName="", string rightSpriteName=""){
		TitleBar.TopLeftButtonIcon.spriteName = leftSpriteName;
		TitleBar.TopRightButtonIcon.spriteName = rightSpriteName;
		TitleBar.TopLeftButton.gameObject.SetActiveRecursively(leftSpriteName != string.Empty);
		TitleBar.TopRightButton.gameObject.SetActiveRecursively(rightSpriteName != string.Empty);
	}
	
	/// <summary>
	/// Runs SAVE_DELAY after SaveEntry, and the panel then closes after a further OUT_TRANS_DELAY.
	/// </summary>
	void OnSaveCompleted(){
		ActionButton.Label.text = LDB.Text("EntrySaved");
		Invoke("Dismiss", OUT_TRANS_DELAY);
	}

	void Dismiss(){
		if(UseNormalTransition)
			PanelManager.Dismiss(UIPanelManager.MENU_DIRECTION.Auto);

		else
			PanelManager.Dismiss(CenterToRight);

	}

	void ShowConfirmDismissDialog(){
		// Dismisses at once when both glucose and note are empty. Otherwise the dialog's confirm
		// callback does the dismissal.
		if(RequiresDimissDialog()){
			MenuManager.Ins.ShowMessage(LDB.Text("ConfirmDismissDialogTitle"), LDB.Text("ConfirmDismissDialogText"), Dismiss, true);	
		} else {
			Dismiss();
		}
	}
	
	bool RequiresDimissDialog(){
		return (Glucose.Value != string.Empty || Note.text != string.Empty);
	}
	
	//new entry
	public void SetupNewEntry(){
		// Init clears old listeners and re-enables the action button, which SaveEntry may have
		// disabled.
		Init();

		UseNormalTransition = true;
		//set title and header buttons
		SetHeaderButtonIcons(string.Empty, CLOSE_BUTTON_SPRITE_NAME);
		TitleBar.SetTitle(LDB.Text("NewEntryTitle"));

		//set button
		ActionButton.Label.text = LDB.Text("SaveEntry");
		UIEventListener.Get(ActionButton.gameObject).onClick = OnSaveButtonPressedNewEntry;

		//set dismiss delegates
		UIEventListener.Get(TitleBar.TopRightButton.gameObject).onClick = delegate{
			ShowConfirmDismissDialog();
		};

		// Focuses the glucose input once the panel has fully entered.
		Panel.AddEnterCompletedDelegate(OnEnterCompleted);
		SetEdittable(true);
	}
	
	void OnEnterCompleted(UITransitionPanel p){
		// During a tutorial the input is left unselected.
		if(!TutorialSystem.ins.isActive) 
			Glucose.Input.selected = true;
	}
	
	void OnSaveButtonPressedNewEntry(GameObject go){
		// Saves as a new log. The extra call runs only on success and only when the entry's date
		// is today, compared as short date strings.
		if(SaveEntry()){
			if(CurrentLog.Date.ToShortDateString() == DateTime.Today.Date.ToShortDateString()) 
				LantabexDebugTool.FakeAdherence();
		}
	}
	
	void SetEdittable(bool canEdit){
		// Applies the same editability to all four fields.
		Glucose.SetEdittable(canEdit);
		Time.SetEdittable(canEdit);
		MealTime.SetEdittable(canEdit);
		Note.SetEdittable(canEdit);
	}

	//view entry
	public void SetupViewEntry(){
		Init();
		UseNormalTransition = false;
		SetHeaderButtonIcons(BACK_BUTTON_SPRITE_NAME, DELETE_BUTTON_SPRITE_NAME);

		// Fields are read-only here. The action button switches to edit mode and the right header
		// button asks to delete.
		SetEdittable(false);

		TitleBar.SetTitle(LDB.Text("ViewEntryTitle"));
		ActionButton.Label.text = LDB.Text("EditEntry");
		UIEventListener.Get(ActionButton.gameObject).onClick = OnEditButtonPressed;

		UIEventListener.Get(TitleBar.TopLeftButton.gameObject).onClick = OnBackPressedViewEntry;
		UIEventListener.Get(TitleBar.TopRightButton.gameObject).onClick = OnDeleteEntryPressed;
	}
	
	void OnEditButtonPressed(GameObject go){
		SetupEditEntry();
	}
	
	void OnBackPressedViewEntry(GameObject go){
		ShowConfirmDismissDialog();
	}
	
	//edit entry
	public void SetupEditEntry(){
		// Uses the same header as view mode, but the fields become editable and saving updates the
		// existing log.
		Init();
		UseNormalTransition = false;
		SetHeaderButtonIcons(BACK_BUTTON_SPRITE_NAME, DELETE_BUTTON_SPRITE_NAME);

		TitleBar.SetTitle(LDB.Text("EditEntryTitle"));
		ActionButton.Label.text = LDB.Text("SaveEntry");
		UIEventListener.Get(ActionButton.gameObject).onClick = OnSaveButtonPressedEditEntry;

		UIEventListener.Get(TitleBar.TopLeftButton.gameObject).onClick = OnBackPressedEditEntry;
		UIEventListener.Get(TitleBar.TopRightButton.gameObject).onClick = OnDeleteEntryPressed;

		SetEdittable(true);
	}
	
	void OnBackPressedEditEntry(GameObject go){
		// Returns to view mode without saving.
		ResetListeners();
		SetupViewEntry();
	}
	
	void OnSaveButtonPressedEditEntry(GameObject go){
		// Passing false makes SaveEntry update the stored log rather than add a new one.
		SaveEntry(false);
	}

	//new past entry
	public void SetupPastNewEntry(){
		// Builds new entry mode and then overrides it with a back button on the left, no right
		// button, slide-out dismissal and a save handler without the today check.
		Init();
		
		SetupNewEntry();
		
		UseNormalTransition = false;
		UIEventListener.Get(TitleBar.TopLeftButton.gameObject).onClick = delegate {
			ShowConfirmDismissDialog();	
		};
		
		SetHeaderButtonIcons(BACK_BUTTON_SPRITE_NAME, string.Empty);
		UIEventListener.Get(ActionButton.gameObject).onClick = OnSaveButtonPressedPastNewEntry;
	}
	
	void OnSaveButtonPressedPastNewEntry(GameObject go){
		// Adds the log through SaveEntry and ignores its result.
		SaveEntry();
	}

	public void BringIn(){
		// During a tutorial the glucose field is moved 100 units nearer on z. GlucoseField undoes
		// this on its first selection.
		if(TutorialSystem.ins.isActive){
			oldGlucosePosition = Glucose.transform.localPosition;
			Glucose.transform.localPosition += new Vector3(0f, 0f, -100f);
		}
	}
}
