/*
 * Lays out one week of logs as a grid: a week caption, then one or more rows per day. Each row
 * holds one log per tag across NumLogsPerRow columns, plus a caption column. A day gets extra rows
 * while its logs include more than one of the same tag, and all rows of a day share one background
 * color that alternates between days. AddLog, UpdateLog and DeleteLog either change a single cell
 * or rebuild every row of the affected day in place. Init must run before rows are added, and
 * SetStartAndEndDate before the first AddRow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LogTable : MonoBehaviour {
	/// <summary>
	/// Relative offset applied to the future warning label on its row.
	/// </summary>
	readonly static Vector2 CENTER_OFFSET = new Vector2(0.065f, 0f);
	const int MAX_EXTRA_ROWS = 3;
	/// <summary>
	/// nextColorIndex alternates these per day: a translucent dark shade, then clear.
	/// </summary>
	readonly static List<Color> ROW_COLORS = new List<Color>(){
		new Color(0f,0f,0f,0.2f),
		Color.clear
	};
	
	public DateTime StartDate;
	public DateTime EndDate;
	
	public OrderedGrid Grid;
	public GameObject WeekCaptionPrefab;
	public GameObject LogRowPrefab;
	public GameObject DividerPrefab;
	public UILabel FutureEntry;

	public OnDataCellPressedDelegate OnDataCellPressed;
	
	int NumLogsPerRow;
	float ColumnWidth;
	int RowHeight;
	
	WeekCaption Week;
	List<LogRow> Rows = new List<LogRow>();
	List<GameObject> Dividers = new List<GameObject>();
	int TableIndex;
	DataCell SelectedCell;
	int nextColorIndex = 0;
	
	void OnEnable(){
		// Lays out the grid again whenever the table is enabled.
		Reposition();
	}
	
	/// <summary>
	/// Grid cells are one caption column plus NumLogsPerRow columns wide; for example, 6 logs at
	/// width 80 give 560. The grid is shifted half a column right and half a row down.
	/// </summary>
	public void Init( int numLogsPerRow, int columnWidth, int rowHeight ){
		ColumnWidth = columnWidth;
		RowHeight = rowHeight;
		NumLogsPerRow = numLogsPerRow;
		
		Grid.cellWidth = ColumnWidth * (NumLogsPerRow + 1);
		Grid.cellHeight = RowHeight;
		
		Grid.transform.localPosition = new Vector3(ColumnWidth * 0.5f, -RowHeight * 0.5f, 0);
		Grid.Reposition();
		
		AddDividers();
		
		FutureEntry.gameObject.SetActiveRecursively(false);
	}
	
	public List<LogRow> GetLogRowsForDate(DateTime date){
		// Compares only the day part, so a day's main row and its extra rows are all returned.
		return Rows.Where( row => row.Date.Date == date.Date).ToList();
	}
	
	/// <summary>
	/// Fills the first empty cell of the log's tag on its day. When none is free, the day's rows
	/// are rebuilt from the logs LogHistory returns for that date.
	/// </summary>
	public void AddLog(Log log){
		DataCell cell = GetEmptyDataCell(log);
		
		if(cell != null){
			cell.Init(log);
			return;
		}
		
		//no empty cell found, need to add extra row

		UpdateRowsWithDate(log.Date);

	}
	
	public DataCell GetEmptyDataCell(Log log){
		List<LogRow> rows = GetLogRowsForDate(log.Date);
		DataCell cell;
		
		foreach(LogRow row in rows){
			cell = row.GetEmptyDataCellForTag(log.Tag);
			if(cell != null){
				return cell;
			}
		}
	
		return null;
	}
	
	public DataCell GetDataCellForLog(Log log){
		List<LogRow> rows = GetLogRowsForDate(log.Date);
		DataCell cell;
		
		foreach(LogRow row in rows){
			cell = row.GetDataCellForLog(log);
			if(cell != null){
				return cell;
			}
		}
		
		return null;
	}
	
	public void UpdateLog(Log log){
		// The last pressed cell is reset before the log is placed again.
		if(SelectedCell != null) SelectedCell.Reset();
		
		AddLog(log);
	}
	
	public void DeleteLog(Log log){
		// Puts default data for the date and tag back into the log's cell, then rebuilds the day
		// so surplus extra rows can go.
		DataCell cell = GetDataCellForLog(log);
		if(cell != null){
			cell.Init(log.Date, log.Tag);
		}
		
		UpdateRowsWithDate(log.Date);		
	}
	
	public void UpdateRowsWithDate(DateTime date){
		// Does nothing when no row has this date. Otherwise every row of the day is removed and
		// destroyed, and a fresh set is built at the position of the first, then renamed.
		List<LogRow> rows = GetLogRowsForDate(date);
		
		if(rows.Count <= 0) return;
		
		int index = Rows.IndexOf( rows[0] );
        foreach (LogRow row in rows)
        {
            Grid.Remove(row.gameObject);
            Rows.Remove(row);
            Destroy(row.gameObject);
        }
	
		AddRow(date, index);
		ReorderRows();
		
	}
	
	public int AddRow(DateTime date, int index){
		// Today becomes the last tick of the current local day, 23:59:59.9999999, so any date
		// after it counts as future.
		DateTime Today = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
		Today = Today.AddDays(1).AddTicks(-1);
		
		bool isFuture = date > Today;
		
		// Future rows get no logs, so the loop below makes exactly one row for them.
		List<Log> logs = isFuture ? null : LogHistory.GetLogsForDate(date);
		Color color = ROW_COLORS[nextColorIndex];
		
		bool isExtraRow = false;
		
		LogRow row;
		// Runs at least once. Each pass adds a row that takes at most one log per tag, and the
		// loop repeats while logs remain, so a day with two logs of one tag gets two rows.
		do{
			row = Grid.Add( ObjectPool.Ins.GetObjectForType("LogRow") ).GetComponent<LogRow>();
			row.SetBGColor( color );
			
			// Remembers the pressed cell for UpdateLog before forwarding the press.
			row.OnDataCellPressed = (DataCell cell) => {
				SelectedCell = cell;
				if(OnDataCellPressed != null) OnDataCellPressed(cell);
			};
			
			Rows.Insert(index, row);
			row.Init(date, logs, NumLogsPerRow, ColumnWidth, RowHeight, isFuture, isExtraRow);
			
			isExtraRow = true;
			++index;
		} while(logs != null && logs.Count > 0);
		
		
		// Wraps after the last color, so with two colors consecutive days alternate.
		if( ( ++nextColorIndex ) >= ROW_COLORS.Count ){
			nextColorIndex = 0;
		}
		
		UpdateFutureEntryText();
		UpdateDividers();
		
		// Returns the index just past the last row inserted.
		return index;
	}
	
	public void PoolLogRows(){
		// Hands every row back to ObjectPool.
		foreach(LogRow row in Rows){
			ObjectPool.Ins.PoolObject(row.gameObject);
		}
	}
	
	private void UpdateFutureEntryText(){
		// Anchors the warning to the background of the first future row. With no future row, it is
		// hidden and re-anchored to the week caption, so Week must already exist.
		UIAnchor FutureEntryAnchor = FutureEntry.gameObject.GetComponent<UIAnchor>();
		
		foreach(LogRow row in Rows){
			if(row.IsFuture){
				FutureEntry.text = LDB.Text("FutureEntryWarning", string.Empty, false, 30);

				FutureEntry.gameObject.SetActiveRecursively(true);
				FutureEntryAnchor.widgetContainer = row.BG;
				FutureEntryAnchor.relativeOffset = CENTER_OFFSET;
				
				return;
			}
		}
		
		FutureEntry.gameObject.SetActiveRecursively(false);
		FutureEntry.text = string.Empty;
		FutureEntryAnchor.widgetContainer = Week.Week;
		
	}
	
	public void SetStartAndEndDate(DateTime startDate, DateTime endDate){
		StartDate = startDate;
		// Moves the end to the last tick of endDate's day, so the week includes all of its last
		// day.
		EndDate = endDate.AddDays(1).AddTicks(-1);
		
		AddWeekCaption(StartDate, EndDate);
	}
	
	void ReorderRows(){
		int index = 0;
		foreach(LogRow row in Rows){
			// Index 0 gives '[00001] LogRow'. The zero padding keeps the names in row order when
			// they are sorted as text.
			row.name = string.Format("[{0}] LogRow",(index + 1).ToString().PadLeft(5, '0'));
			++index;
		}
		
		Invoke("Reposition", 0.01f);
	}
	
	public void Reposition(){
		Grid.Reposition();
	}
	
	void AddWeekCaption(DateTime startDate, DateTime endDate){

		Week = Grid.AddPrefab(WeekCaptionPrefab).GetComponent<WeekCaption>();
		
		Week.SetTitle(startDate, endDate);
		Week.SetBGColor(Color.clear);
		// The caption spans the full 640 units whatever the column width.
		Week.SetBGSize(640f, RowHeight);
	}

	void AddDividers(){
		GameObject divider;
		for(int i=0; i<NumLogsPerRow; i++){
			// One divider per log column, created once in Init and placed by UpdateDividers.
			divider = NGUITools.AddChild(gameObject, DividerPrefab).GetComponent<UISprite>().gameObject;
			
			divider.GetComponent<UISprite>().pivot = UIWidget.Pivot.Top;
			
			Dividers.Add(divider);
		}
	}
	
	void UpdateDividers(){
		GameObject divider;
		for(int i=0; i<Dividers.Count; i++){
			divider = Dividers[i];
			// x is (i + 1.5) columns from the left edge at -320; for example, columns of 80 put
			// the first at -200. With a top pivot at -RowHeight, each 3-unit-wide line starts
			// below the week caption and runs down Rows.Count rows.
			divider.transform.localPosition = new Vector3((i + 1.5f) * ColumnWidth - 320f, -RowHeight, 0);
			divider.transform.localScale = new Vector3(3f, Rows.Count * RowHeight);
		}
	}

	public delegate void OnDataCellPressedDelegate(DataCell cell);
}
