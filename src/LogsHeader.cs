/*
 * Builds a two-row column header in Awake: a full-width line at y -50, a Day column, three meal
 * columns each split into Pre and Post sub-columns, and an Other column, with a vertical divider
 * at each column's left edge.
 */
using UnityEngine;
using System.Collections.Generic;

public class LogsHeader : MonoBehaviour {
	private const int NUM_COLS=8;
	private const float HEADER_WIDTH=640;
	private const int HEADER_HEIGHT=100;
	private const float COL_WIDTH=80f;
	private const float LONG_COL_WIDTH=160f;
	
	private static List<string> headerTitles = new List<string>{"Pre","Post"};
	private static List<string> longHeaderTitles = new List<string>{"Breakfast","Lunch","Dinner"};
	public GameObject HeaderContainer;
	public GameObject HeaderItemPrefab;
	public GameObject DividerPrefab;
	
	void Awake(){
		int colCount=0;
		int longColCount=0;
		Transform line = NGUITools.AddChild(gameObject,DividerPrefab).transform;
		line.GetComponent<UISprite>().pivot = UIWidget.Pivot.Left;
		line.localScale = new Vector3(HEADER_WIDTH,3);
		line.localPosition=new Vector3(0,-50);
		HeaderContainer.transform.localPosition = new Vector3(40,0,0);
		
		CreateHeader(LDB.Text("Day"),0,-25,COL_WIDTH,false);
		
		foreach(string header in longHeaderTitles){
			// Meal headers sit at x 120, 280 and 440, each 160 wide, so their dividers fall at 40,
			// 200 and 360.
			CreateHeader(LDB.Text(header),COL_WIDTH*2*longColCount+120,-25,LONG_COL_WIDTH);
			foreach(string subheader in headerTitles){
				// Sub-columns sit at x 80 to 480 in steps of 80, each with a divider 40 to its
				// left.
				CreateHeader(LDB.Text(subheader),COL_WIDTH*(colCount+1),-75,COL_WIDTH);
				colCount++;
			}
			longColCount++;
		}
		// Closes the last sub-column at x 520, since CreateHeader only places a divider on a
		// column's left edge.
		AddDivider(COL_WIDTH*(colCount+0.5f),-75);
		
		CreateHeader(LDB.Text("Other"),COL_WIDTH*2*longColCount+COL_WIDTH,-25,COL_WIDTH);
		
	}
	
	private HeaderItem CreateHeader(string text, float xPos, float yPos, float width, bool addDivider=true){
		HeaderItem item = NGUITools.AddChild(HeaderContainer,HeaderItemPrefab).GetComponent<HeaderItem>();
		
		item.SetText(text);
		item.transform.localPosition = new Vector3(xPos,yPos);
		if(addDivider){
			// Headers are placed by their centre, so the left edge is half a width to the left.
			AddDivider(xPos-width*0.5f,yPos);
		}
		return item;
	}
	
	private void AddDivider(float xPos, float yPos){
		GameObject div = NGUITools.AddChild(HeaderContainer,DividerPrefab);
		div.GetComponent<UISprite>().pivot=UIWidget.Pivot.Center;
		div.transform.localPosition = new Vector3(xPos,yPos);
		div.transform.localScale = new Vector3(3,50);
	}
}
