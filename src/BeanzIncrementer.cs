/*
 * Keeps a table of beanz currency state, one entry per character or placeable id, and advances the
 * balances once per second. Start sets the static instance and starts the Pulse coroutine, which
 * raises the static Tick event every second. Once DataStorage is ready, GetCurrenciesFromServer
 * rebuilds the table from the local database with default timings. It then requests the server's
 * figures, stores the server clock offset, overwrites each known entry and subscribes
 * UpdateCharacterCurrencies to Tick. Resuming the app repeats the fetch, and the static accessors
 * read and write through the one instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

public class BeanzIncrementer : MonoBehaviour
{
	public delegate void UpdateTick();
	public static void AddTick ( UpdateTick newtick ) { Tick += newtick;}
	public static void RemoveTick(UpdateTick thetick){Tick -= thetick;}           
	/// <summary>
	/// Starts with an empty delegate so Pulse can invoke Tick with no subscribers and no null
	/// check.
	/// </summary>
	private static  event UpdateTick Tick = delegate {};

	private Dictionary<string,HarvestableInfo> harvestable;
	/// <summary>
	/// Seconds the server clock is ahead of local UTC; UpdateCharacterCurrencies adds it to local
	/// time.
	/// </summary>
	private int time_offset;
	public static int TIME_OFFSET { get { return ins.time_offset; } }
	
	/// <summary>
	/// next_awarded is a Unix time in seconds, interval is seconds between awards, and balance is
	/// held at or below award_limit.
	/// </summary>
	public class HarvestableInfo
	{
		public string category;
		public string id;
		public int next_awarded;
		public int interval;
		public int amount_awarded;
		public int balance;
		public int award_limit;	
	}
	
	/// <summary>
	/// Returns null, with a warning, if there is no instance or table yet or the id is unknown;
	/// callers must handle null.
	/// </summary>
	public static HarvestableInfo GetHarvestableInfo ( string id )
	{
		if ( ins == null || ins.harvestable == null || !ins.harvestable.ContainsKey(id)  )
		{
			AyLog.LogWarning("character id not found: " + id);
			return null;
		}		
		else
		{
			return ins.harvestable[id];
		}	
	}
	
	/// <summary>
	/// Uses the same guard, and the new balance is not clamped to award_limit.
	/// </summary>
	public static void SetBalance ( string id , int balance)
	{
		if ( ins == null || ins.harvestable == null || !ins.harvestable.ContainsKey(id) )
		{
			AyLog.LogWarning("character id not found: " + id);
			return;
		}	
		else
		{
			ins.harvestable[id].balance = balance;
		}	
	}
		
	private static BeanzIncrementer ins;
	private static UpdateTick hk;
	// Use this for initialization
	void Start () {
		// Set before setup so the static accessors and the coroutine-driven updates can reach this
		// instance.
		ins = this;
		StartCoroutine(Pulse());
		

		if ( DataStorage.ready() )
		{
			SetupCharacters();
		}
		else
		{
			DataStorage.onDatabaseReady += SetupCharacters;
		}	
	}	
	
	IEnumerator Pulse()  {
		while( true ) {	
			yield return new WaitForSeconds(1);
			Tick();		
		}
	}
	
	/// <summary>
	/// On resume the figures are fetched again, so balances catch up on time spent paused.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if(!paused)
		{
			if ( DataStorage.ready() ) 
			{
				GetCurrenciesFromServer();
			}
		}
	}
	
	/// <summary>
	/// Both database sections are scanned locally and sent to the server as the "categories" field.
	/// </summary>
	readonly string[] categories = new string[]{ "user_game_world_characters" ,  "user_game_world_placeables"  };
	
#region Character Info
	void SetupCharacters()
	{		
		GetCurrenciesFromServer();		
	}
	
	void GetCurrenciesFromServer()
	{		
		// Local defaults come first, so ids missing from the server response still have entries.
		RefreshCharacterInfo();

		//	Get New Balance Information
		Request.New("get world currencies user","assets/world/currencies/get/",this.gameObject,
		(r)=>{										
			if( r.data.Get<bool>("success"))
			{			
				// Example: server time 1000 and local time 990 give an offset of 10.
				time_offset = int.Parse(r.data["time"].Get<string>()) - ConvertToUnixTime(DateTime.UtcNow);
				JSObject charArr = r.data["characters"];
				for(int i = 0, end = charArr.Length; i < end; ++i)
				{ 
					JSONNode node = charArr[i];
					
					// Ids the server returns that are not in the local table are ignored.
					if(harvestable.ContainsKey(node.name))
					{
						harvestable[node.name].next_awarded = int.Parse(node["next_awarded"].Get<string>());
						harvestable[node.name].interval = int.Parse(node["interval"].Get<string>());
						harvestable[node.name].amount_awarded = node["amount_awarded"].Get<int>();
						harvestable[node.name].balance = node["balance"].Get<int>();
						harvestable[node.name].award_limit = node["award_limit"].Get<int>();		
					}
				}
				
				UpdateCharacterCurrencies();
				// After one immediate catch-up, the updater runs on every one-second Tick.
				Tick += UpdateCharacterCurrencies;
			}
		}).setData(new JSObject().Set("categories",categories.Serialize()));
	}

	void RefreshCharacterInfo()
	{
		// Each rebuild starts with the updater detached; it is attached again only after a
		// successful response.
		Tick -= UpdateCharacterCurrencies;
		harvestable = new Dictionary<string, HarvestableInfo>();
		foreach ( string category in categories )
		{
			if ( !DataStorage.db.Has(category) ){ continue; }
			
			foreach ( string id in DataStorage.db[category].Keys )
			{
				// The base period is 1 second while the tutorial is active, otherwise 60.
				float base_int = TutorialSystem.ins.isActive ? 1f : 60f;
						
				JSObject currency = DataStorage.db[category][id].Get<JSObject>("currencies.beanz");
				float interval = currency.Get<float>("interval");
				int award_limit = currency.Get<int>("award_limit");
				float balance = currency.Get<float>("balance");

				// An award_limit of -1 means no cap.
				if ( award_limit == -1 )
				{
					award_limit = int.MaxValue;
				}				
	
				HarvestableInfo info = new HarvestableInfo();
				info.category = category; 
				info.id = id;
				info.amount_awarded = 1;
				// Truncated division: base 60 and interval 4 give 15 s, and interval 0.5 gives 120
				// s. Interval 120 gives 0, which UpdateCharacterCurrencies treats as never
				// awarding.
				info.interval = (int)( base_int / interval );
				info.award_limit = award_limit;
				
				info.next_awarded = ConvertToUnixTime( DateTime.UtcNow ) + info.interval;
				
				info.balance = UnityEngine.Mathf.Min ( (int) balance, award_limit);
								
				harvestable[id] = info;		
			}
		}
	}
	

	
	void UpdateCharacterCurrencies()
	{
		int currTime = ConvertToUnixTime( DateTime.UtcNow ) + time_offset;
		
		foreach ( string id in harvestable.Keys )
		{
			// Entries whose progress is "hidden" are skipped, so their balance and next award time
			// stay frozen.
			if ( DataStorage.db[ harvestable[id].category ][id].Get<string>("progress") == "hidden" )
			{
				continue;
			}
			
			int next = harvestable[id].next_awarded;
			int interval = harvestable[id].interval;
			int untilNext = next - currTime;
			
			// Catches up on every missed award. Example: next 100, interval 15, now 131 steps next
			// to 115, 130 and 145, adding three awards, each step capped at award_limit.
			if ( untilNext < 0 && interval > 0 )
			{
				while( next < currTime )
				{
					next += interval;
					harvestable[id].balance = Mathf.Min( harvestable[id].balance + harvestable[id].amount_awarded , harvestable[id].award_limit );	
				}
				
				harvestable[id].next_awarded = next;
			}				
		}
	}

#endregion	

#region Time Functions
	readonly DateTime zeroTime = new DateTime( 1970, 1, 1, 0, 0, 0, 0 );
	private DateTime ConvertFromUnixTime( int unixtime )
	{		
		return zeroTime.AddSeconds(unixtime);
	}
	
	private int ConvertToUnixTime( DateTime utctime )
	{
		// Seconds since the epoch, truncated to int.
		return (int)(utctime - zeroTime).TotalSeconds;
	}
#endregion
}
