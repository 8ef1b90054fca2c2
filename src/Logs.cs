/*
 * Shows one month of logged readings as a scroll list of week tables, rebuilt by a coroutine
 * whenever the month changes or the panel finishes entering. Log history events add, update or
 * delete cells in the matching week table, then reposition the list and scroll to that date.
 * OnSetupComplete fires after each rebuild, and its one-shot handlers unsubscribe themselves: the
 * first build dismisses the panel, and the build after entering focuses on today. Tapping a cell
 * opens the entry panel for a new or existing log.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Logs:MonoBehaviour{
	/// <summary>
	/// Day that starts each week table, as a DayOfWeek number; 1 is Monday.
	/// </summary>
	public const int START_OF_WEEK=1; //0-6
	public static Logs Ins;
	public delegate void OnSetupCompleteDel();
	public OnSetupCompleteDel OnSetupComplete;
	public UIPanelManager PanelManager;
	public GameObject LogTablePrefab;
	public UIScrollList ScrollList;
	public LogScreenTitle TitleBar;
	public UILabel CurrentMonth;
	public UIButton LeftMonthButton;
	public UIButton RightMonthButton;
	private int ColumnWidth = 80;
	private int RowHeight=87;
	private int NumLogsPerRow=7;
	private UITransitionPanel Panel;
	/// <summary>
	/// Any day in the shown month; a build uses only its year and month.
	/// </summary>
	[HideInInspector]public DateTime CurrentDate;
	private static readonly Vector3 ScrollListStartPos = new Vector3(0,-65,0);
	
	void Awake(){
		Ins=this;
	}

	void Start(){
		TitleBar.SetTitle(LDB.Text("ViewLogsTitle"));
		LogHistory.Init();
		LogHistory.OnLogDeleted+=DeleteLog;
		LogHistory.OnLogUpdated+=UpdateLog;
		LogHistory.OnLogAdded+=AddLog;		
		// Removes itself after its first run, so the first finished build dismisses the panel at
		// once.
		OnSetupComplete+=DeactivatePanel;
	}
	
	void OnEnable(){
		UIEventListener.Get(LeftMonthButton.gameObject).onClick += PrevMonth;
		UIEventListener.Get(RightMonthButton.gameObject).onClick += NextMonth;
		UIEventListener.Get(TitleBar.TopLeftButton.gameObject).onClick+=OnClosePressed;
		Panel=GetComponent<UITransitionPanel>();
		Panel.AddEnterCompletedDelegate(OnEnterCompleted);
		// Each history load shows the current month; this handler is attached only while the
		// object is enabled.
		LogHistory.OnLogHistoryLoaded+=()=>{
			SetDate(DateTime.Now);
		};
	}
	
	void OnDisable(){
		UIEventListener.Get(LeftMonthButton.gameObject).onClick = null;
		UIEventListener.Get(RightMonthButton.gameObject).onClick = null;
		UIEventListener.Get(TitleBar.TopLeftButton.gameObject).onClick = null;
		Panel.RemoveEnterCompleteDelegate(OnEnterCompleted);
		// Assigning null clears every handler on this event, not only the one added in OnEnable.
		LogHistory.OnLogHistoryLoaded=null;
	}
	
	private void DeactivatePanel(){
		Panel.DismissImmediate();
		OnSetupComplete-=DeactivatePanel;
	}
	
	private void SetUpLogs(){
		StartCoroutine(CreateLogs());
	}
	
	/// <summary>
	/// Input stays locked and the spinner shows for the whole build, which makes one LogTable per
	/// week and fills it row by row; OnSetupComplete runs only after input is unlocked.
	/// </summary>
	private IEnumerator CreateLogs(){
		UIManager.instance.LockInput();
		MenuManager.Ins.ForceShowSpinner();
		DateTime startOfMonth = new DateTime(CurrentDate.Year,CurrentDate.Month,1);
		CurrentMonth.text=startOfMonth.ToString("MMMM yyyy");
		ClearScrollList();
		int numDays = DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month);
		int rowIndex=0;
		LogTable log=null;
	
		yield return null; //wait a frame before making the scroll list items
		for(int i=0;i<numDays;i++){
			DateTime date = startOfMonth.AddDays(i);
			int daysTilNextWeek = GetDaysTilNextWeek(date);
			
			// A new table starts on the month's first day and on every Monday, the only day with 7
			// days left in its week.
			if(i==0 || daysTilNextWeek==7){
				//add log table
				rowIndex=0;
				// Clamping ends the last table on the month's last day; e.g. a month starting on a
				// Wednesday has 5 days left, so endDay is 5 and the first table covers days 1 to
				// 5.
				int endDay = Mathf.Clamp(i+daysTilNextWeek,0,numDays);
				log = AddLogTable(date,startOfMonth.AddDays(endDay-1));
				yield return null;
			}
			// AddRow takes and returns the running row index, which resets to 0 for each new
			// table.
			rowIndex=log.AddRow(date,rowIndex);
			log.Reposition();
		}
		ScrollList.Reposition(true);
		MenuManager.Ins.HideSpinner();
		UIManager.instance.UnlockInput();
		if(OnSetupComplete!=null){
			OnSetupComplete();
		}
	}
	
	private void ClearScrollList(){
		// Rows go back to the pool before the list clears its items.
		foreach(GameObject go in ScrollList.items){
			LogTable log = go.GetComponent<LogTable>();
			log.PoolLogRows();
		}
		ScrollList.ClearList(true);
	}
	
	/// <summary>
	/// Counts the days from dt to the end of its week, dt included, from 1 to 7. E.g. Sunday: the
	/// next day is Monday (1), 1-1+7=7, 7%7+1=1; Monday: Tuesday (2) gives 6, 6%7+1=7.
	/// </summary>
	private int GetDaysTilNextWeek(DateTime dt){
		int dayOfWeek = (int)dt.AddDays(1).DayOfWeek;
		int daysTil = START_OF_WEEK-dayOfWeek + 7;
		daysTil = daysTil%7+1;
		return daysTil; //amount of days until next sunday/end of week
	}
	
	private LogTable AddLogTable(DateTime date, DateTime endDate){
		LogTable log = ScrollList.AddPrefab(LogTablePrefab).GetComponent<LogTable>();
		log.Init(NumLogsPerRow,ColumnWidth,RowHeight);
		log.OnDataCellPressed+=DataCellPressed;
		log.SetStartAndEndDate(date,endDate);
		return log;
	}
	
	/// <summary>
	/// Linear search by inclusive date range; returns null for dates outside the shown month.
	/// </summary>
	private LogTable GetLogTableForDate(DateTime dt){
		foreach(GameObject go in ScrollList.items){
			LogTable log = go.GetComponent<LogTable>();
			if(log.StartDate<=dt && log.EndDate>=dt){
				return log;
			}
		}
		return null;
	}
	
	private LogTable GetLogTableForLog(Log log){
		return GetLogTableForDate(log.Date);
	}
	
	/// <summary>
	/// Logs outside the shown month are ignored.
	/// </summary>
	private void AddLog(Log log){
		LogTable table = GetLogTableForLog(log);
		if(table==null){
			return;
		}
		table.AddLog(log);
		RepositionLogs();
		FocusOnDate(log.Date);
	}
	
	private void UpdateLog(Log log){
		LogTable table = GetLogTableForLog(log);
		if(table==null){
			return;
		}
		table.UpdateLog(log);
		RepositionLogs();
		FocusOnDate(log.Date);
	}
	
	private void DeleteLog(Log log){
		LogTable table = GetLogTableForLog(log);
		if(table==null){
			return;
		}
		table.DeleteLog(log);
		RepositionLogs();
		FocusOnDate(log.Date);
	}
	
	private void RepositionLogs(){
		// Skipped while the list is inactive.
		if(ScrollList.gameObject.active){
			ScrollList.Reposition(true);
			ScrollList.UpdateBounds(false);
		}
	}
	
	private void FocusOnDate(DateTime dt){
		LogTable log = GetLogTableForDate(dt);
		if(log==null) return;
		ScrollList.FocusOn(log.gameObject,8);
	}
	
	private void ReturnToMM(){
		Panel.Dismiss();
	}
	
	private void PrevMonth(GameObject go){
		SetDate(CurrentDate.AddMonths(-1));
	}
	
	private void NextMonth(GameObject go){
		SetDate(CurrentDate.AddMonths(1));
	}
	
	/// <summary>
	/// Starts the rebuild, then enables the next-month arrow only once that month has begun; e.g.
	/// while viewing the current month it stays disabled.
	/// </summary>
	private void SetDate(DateTime dt){
		CurrentDate=dt;
		SetUpLogs();
		DateTime newDate = dt.AddMonths(1);
		DateTime startOfNextMonth = new DateTime(newDate.Year,newDate.Month,1);
		RightMonthButton.isEnabled = startOfNextMonth<=DateTime.Now;
	}
	
	private void OnClosePressed(GameObject go){
		ReturnToMM();
	}

	//
	// Log Cells
	//
	private void DataCellPressed(DataCell cell){
		// Empty cells open a past new entry and filled cells view the existing log; both pass
		// cell.log.
		if(cell.empty){
			OpenNewLogScreen(cell.log);
		}else{
			OpenViewLogScreen(cell.log);
		}
	}
	
	private void OpenViewLogScreen(Log log){
		PanelManager.BringIn("[Panel] Entry",Entry.RightToCenter);
		Entry entry = PanelManager.CurrentPanel.GetComponent<Entry>();
		entry.SetupViewEntry();
		entry.SetLog(log,false);
	}
	
	private void OpenNewLogScreen(Log log){
		PanelManager.BringIn("[Panel] Entry",Entry.RightToCenter);
		Entry entry = PanelManager.CurrentPanel.GetComponent<Entry>();
		entry.SetupPastNewEntry();
		entry.SetLog(log,true);
	}

	//
	// Init
	//
	private void FocusOnComplete(){
		FocusOnDate(DateTime.Now);
		OnSetupComplete-=FocusOnComplete;
	}
	
	private void OnEnterCompleted(UITransitionPanel p){
		//show tutorial
		if(PlayerPrefs.GetInt("firstLog",0)==0){
			MenuManager.Ins.ShowMessage("Log Screen","These are your logged blood glucose readings. Scroll up or down to view them, or tap an arrow to view other months.",delegate{
				MenuManager.Ins.ShowMessage("Log Screen","Tap an entry to view details and edit it, or tap a [+] to log an old reading.");
			});
			PlayerPrefs.SetInt("firstLog",1);
		}
		
		// Subscribed before the build starts so it runs when this build completes.
		OnSetupComplete+=FocusOnComplete;
		SetUpLogs();
	}

}
