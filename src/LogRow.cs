/*
 * Builds one day's row of the log table: a day caption followed by NumCells data cells, where cell
 * i stands for the tag Log.TAGS[i]. Init reuses cells made by an earlier call and adds more from
 * the prefab as needed, so a pooled row can be filled again. Each cell takes one log of its tag
 * and removes it from the caller's list, letting the caller add extra rows for whatever remains.
 * Presses on any cell are forwarded through OnDataCellPressed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LogRow : MonoBehaviour {
	
	public OnDataCellPressedDelegate OnDataCellPressed;

	public DateTime Date;
	public GameObject DataCellPrefab;
	public GameObject DayCaptionPrefab;
	public OrderedGrid Grid;
	public UISprite BG;
	[HideInInspector]
	public bool IsFuture;
	public int NumCells = 6;

	DayCaption Day;
	List<DataCell> DataCells = new List<DataCell>();
	
	int GridPos;


	/// <summary>
	/// logs is consumed: every log placed in a cell is removed from it, and it is not read when
	/// isFuture is true. isExtraRow hides the day caption for a second or later row of the same
	/// day.
	/// </summary>
	public void Init(DateTime date, List<Log> logs, int numCells, float cellWidth, float cellHeight, bool isFuture, bool isExtraRow){
		Date = date;
		NumCells = numCells;
		IsFuture = isFuture;
		
		if(Day == null){
			Day = Grid.AddPrefab(DayCaptionPrefab).GetComponent<DayCaption>();
		}
		
		Day.SetDate(date);
		Day.SetVis(!isExtraRow);
		
		// The background spans one column for the caption plus one per cell; for example, 6 cells
		// of width 80 give 560.
		BG.transform.localScale = new Vector3((numCells + 1) * cellWidth, cellHeight, 0);
		Grid.cellWidth = cellWidth;
		Grid.cellHeight = cellHeight;
		
		for(int i=0; i < NumCells; ++i){
			DataCell cell;
			
			if (DataCells.Count <= i){
				cell = Grid.AddPrefab(DataCellPrefab).GetComponent<DataCell>();
				DataCells.Add(cell);
			} else {
				cell = DataCells[i];
			}
			
			if(isFuture){
				cell.SetVisible(false);
			}else{
				cell.SetVisible(true);
				//set generic data if nothing found
				
				//find log
				List<Log> logsOfTag = logs.Where( log => log.Tag == Log.TAGS[i] ).ToList();
				logsOfTag.Sort(LogHistory.CompareLogs);
				
				//if we find some set the cell to it
				if(logsOfTag.Count > 0){
					// Takes the log that sorts last under LogHistory.CompareLogs. Others of this
					// tag stay in logs for a later row.
					Log matchingLog = logsOfTag.Pop();
					logs.Remove(matchingLog);
					cell.Init( matchingLog );
					
				}else{
					//no log found, init with default data
					cell.Init( date, Log.TAGS[i] );
				}

				// The delegate is read at press time, so a handler assigned after Init still
				// receives presses.
				cell.OnPressed = (DataCell selectedCell) =>{
					if(OnDataCellPressed != null) OnDataCellPressed(selectedCell);
				};
			}
		}
		
		Grid.Reposition();
	}
	
	public void AddLog(Log log){
		// The tag must be in Log.TAGS, with a cell already created for its index.
		int index = Log.TAGS.IndexOf( log.Tag );
		DataCells[index].Init( log );
	}
	
	public DataCell GetDataCellForTag(string tag){
		int index = Log.TAGS.IndexOf( tag );
		
		// Returns null for a tag outside Log.TAGS (index -1) or one whose cell has not been
		// created.
		if(index >= DataCells.Count || index < 0) return null;
		
		return DataCells[index];
	}
	
	public DataCell GetEmptyDataCellForTag(string tag){
		DataCell data = GetDataCellForTag(tag);

		// Returns null when the tag has no cell or its cell already holds a log.
		if(data == null || !data.empty) return null;

		return data;
	}
	
	public DataCell GetDataCellForLog(Log log){
		DataCell data = GetDataCellForTag(log.Tag);
		
		// Returns the cell only if it currently shows this log.
		if(data != null && data.log == log)
			return data;
			
		return null;
	}

	public void SetBGColor(Color color){
		BG.color = color;
	}
	
	public delegate void OnDataCellPressedDelegate(DataCell cell);
}
