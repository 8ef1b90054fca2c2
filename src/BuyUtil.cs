/*
 * Collects items into one batch and sends them as a single batch_buy_items request through a
 * shared instance. Queue ignores a repeat of the same id and type, and after each add asks an
 * optional check delegate whether to buy now. The list is cleared after each send.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BuyUtil {
	
	public delegate bool BuyImmediateCheckDelegate(List<ItemInfo> queued);
	
	public struct ItemInfo {
		
		private string _id;
		private string _type;
		
		public ItemInfo(string id, string type)
		{
			_id = id; _type = type;
		}
		
		public string id {
			get { return _id; }
		}
		public string type {
			get { return _type; }
		}
	}
	
	private BuyImmediateCheckDelegate immediateCheck;
	
	private Callback buyCallback;
	
	private List<ItemInfo> item_ids;
	
	private BuyUtil()
	{
		item_ids = new List<ItemInfo>();
	}
	
	static private BuyUtil _ins = new BuyUtil();
	static public BuyUtil ins {
		get { return _ins; }
	}
	
	public ItemInfo[] items
	{
		// Returns a copy, so callers cannot change the queue through it.
		get { return item_ids == null ? null : item_ids.ToArray(); }
	}
	
	public void SetCheckDelegate(BuyImmediateCheckDelegate del)
	{
		immediateCheck = del;
	}

	public void SetBuyCallback(Callback callback)
	{
		buyCallback = callback;
	}
	
	public void BuyImmediate()
	{
		Buy();
	}
	
	public void Queue(string item_id, string item_type)
	{
		foreach(ItemInfo item in item_ids){
			if(item.id == item_id && item.type == item_type) {
				AyLog.LogWarning("attempting to buy duplicate item. ignoring queue request\nid=" + item_id + "\ntype=" + item_type);
				return;
			}
		}
		
		item_ids.Add(new ItemInfo(item_id, item_type));
		
		// The delegate sees the live list including the new item, e.g. it can return true once two
		// items are queued.
		if(immediateCheck != null && immediateCheck(item_ids)) {
			Buy();
		}
	}
	
	public void Reset()
	{
		item_ids.Clear();
	}
	
	void Buy()
	{	
		if(item_ids == null || item_ids.Count == 0) return;
		
		Request req = new Request("batch_buy_items", false);
		string objs = string.Empty;
		
		foreach(ItemInfo item in item_ids) {
			// Each item becomes "id":{"type":"t"}, so two items give
			// {"a":{"type":"x"},"b":{"type":"y"}} once the last comma is cut and braces are added.
			objs += "\"" + item.id + "\":{\"type\":\"" + item.type + "\"},";
		}
		
		objs = "{" + (objs.Length > 0 ? objs.Substring(0, objs.Length-1) : string.Empty) + "}";
		AyLog.Log("[BuyUtil] " + objs);
		
		req.Add("items_json", objs);
		
		JSONClient.SendRequest(req, buyCallback, false);
		
		// Cleared right after sending and before the reply, so items queued meanwhile start a new
		// batch.
		item_ids.Clear();
	}
}
