/*
 * If the log screen's current date is on or before a fixed cutoff, CheckDate attaches CheckCell to
 * the cell press event of each LogTable row in the scroll list. CheckCell shows a greeting when a
 * pressed cell's day and month match one fixed date.
 */
using UnityEngine;

public class Launch : MonoBehaviour {
	private void Start() {	
	}

	private void CheckDate() {
		var date = new System.DateTime(2012, 10, 31, 23, 59, 59);
		if (Logs.Ins.CurrentDate <= date) {
			foreach (GameObject row in Logs.Ins.ScrollList.items) {
				if (row != null) {
					var table = row.GetComponent<LogTable>();
					if (table != null) {
						table.OnDataCellPressed += CheckCell;
					}
				}
			}
		}
	}

	private void CheckCell(DataCell cell) {
		if (cell.Date.Day == 8 && cell.Date.Month == 10) {
			MenuManager.Ins.ShowMessage("Happy Birthday", "Happy birthday Sam!");
		}
	}
}
