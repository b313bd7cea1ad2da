using System;
using System.Collections.Generic;

public class DEObject_Removable : DEObject_Structure
{
	public bool awarded = false;
	public int runesToGive = 0;
	
	public const float rewardChance = 0.80f;
	public const float jackpotChance = 0.03f;
	public const int maxRunesGiven = 1;
	public const int jackpotRunes = 20;

	public static TimeSpan giveoutInterval = new TimeSpan(0,12,0,0);

	public DEObject_Removable()
	{
		shape = new FShape_Rect(new UnityEngine.Vector2(1,1));
	}

	public override UnityEngine.Vector2 gridArea
	{
		get
		{
			return new UnityEngine.Vector2(1,1);
		}
	}
	
	public override string objectTypeId
	{
		get
		{
			return "removable";
		}
	}	

	public static string spreadsheetName
	{
        get
        {
            return "Spreadsheets/Structures/Removables";
        }
	}	

	public override bool isNavigable
	{
		get
		{
			return true;
		}
	}
		
	public override bool isTargetable
	{
		get
		{
			return false;
		}
	}

	#region DEObject overrides
	
		public override bool ProcessMessage(DEObjectData message)
		{
            if (message.GetString("id") == "upgrade")
			{
				// Do we have enough builders?
				if (!world.HasBuildersToBuildOrUpgrade(this))
				{
					UserMessages.ReportId("not_enough_builders");
					return false;
				}
				
				// If this is not upgrading, then we start the upgrade, otherwise we do nothing
				if (!upgrading)
				{
					if (world.DeductCurrencyForBuildOrUpgrade(this))
					{
						StartUpgrading();
						return true;
					}
					else
					{
						// Don't need to report message, already has been reported by
						// deductcurrency
						return false;
					}
				}
				else
				{
					DEDebug.LogError("Removable already being removed");
					return false;
				}
			}
			else
			{
				// See whether or not the base class can handle it
				return base.ProcessMessage(message);	
			}
		}
	
		public override void Update()
		{
			base.Update();
		}
	
	#endregion
	
	public override DEObjectData Save()
	{
		DEObjectData data = base.Save();
		
		data.SetInt("runesToGive", runesToGive);
		
		return data;
	}
		
	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
			return false;
			
		runesToGive = data.GetInt("runesToGive");
				
		return true;
	}

	public static bool CreateRandomRemovable(DEGameState world)
	{
		// find a random location that isn't taken
		int x = -1;
		int y = -1;
		for(int i=0; i<1000; ++i)
		{
			x = DE.random.Next()%Map.mapWidth;
			y = DE.random.Next()%Map.mapWidth;
			if (world.GetObjectAtPosition(new UnityEngine.Vector2(x,y)) == null)
				break;
			x = y = -1;
		}
		if (x == -1 || y == -1)
			return false; // can't create it, the playfield is full
	
		// pick a random removable
		Priralin.Spreadsheet spreadsheet = SpreadsheetCache.Get("removable");
		int numTypes = spreadsheet.GetInt("totalTypes", "LVL0", 1);
		int type = DE.random.Next()%numTypes;
		
		// pick what kind of reward it might give
		int runes = 0;
		double luck = DE.random.NextDouble();
		if (luck <= rewardChance)
			runes = DE.random.Next()%maxRunesGiven + 1;
		if (luck <= jackpotChance)
			runes = jackpotRunes;

		// spawn the object in the world
		DEObject_Removable r = DEObjectFactory.Create<DEObject_Removable>("removable");
		r.level = type;
		r.SetPosition(new UnityEngine.Vector2(x,y));
		r.AlignToGrid();
		r.runesToGive = runes;
		r.id = world.NextFixedObjectId();
		r.RestoreHitpoints();
		world.AddObject(r);
        world.ProcessAddAndRemoveLists();

		return true;
	}
	
	public static bool GiveoutRemovables(DEGameState world)
	{
		// find out if there are any to give out
		int numRemovables = world.CountObjectsOfType<DEObject_Removable>();
		DateTime lastGiven = world.lastRemovableGiven;
		TimeSpan sinceLast = DE.serverNow.Subtract(lastGiven);

		if (sinceLast.TotalDays > 4 * 365 ||		// more than 4 years since last
			sinceLast.TotalMinutes < 0)				// or something weird like going backwards in time
		{
			world.lastRemovableGiven = DE.serverNow;
			return true;
		}
		
		// figure out how many give out
		bool newRemovablesCreated = false;
		int safetyCounter = 100;
		while(sinceLast.TotalHours > giveoutInterval.TotalHours &&	// how many need to be made 
			safetyCounter > 0)	// safety counter to stop infinite loops
		{
			if (numRemovables >= 100)
				break;

			sinceLast = sinceLast.Subtract(giveoutInterval);
			world.lastRemovableGiven = world.lastRemovableGiven.Add(giveoutInterval);
			++numRemovables;
			--safetyCounter;
			newRemovablesCreated = true;
			CreateRandomRemovable(world);
		}
		if (safetyCounter == 0 || numRemovables >= 100)
			world.lastRemovableGiven = DE.serverNow; // errored-out somehow, just reset the timer
		return newRemovablesCreated;
	}
	
	public override string ToString()
	{
		return base.ToString() + "runesToGive=" + runesToGive + "\n";
	}

	protected override void FinishUpgrade()
	{
		// Is it still upgrading?
		if (upgrading)
		{
			if (runesToGive > 0)
        	{
				string id = runesToGive == 1 ? "found_crystal" : "found_crystals";

                // Report to user
                UserMessages.Report(Priralin.UIText.Get(id,
                    spreadsheet.niceName,
                    runesToGive.ToString()));

                world.GiveRunes(runesToGive);
                world.gameStats.totalSpecialCurrencyCollectedFromMap += runesToGive;
			}
			else
			{
                // Report to user
                UserMessages.Report(Priralin.UIText.Get("object_removed",
                    spreadsheet.niceName));
			}
			
			awarded = true;
			
			// Not upgrading anymore
			_upgrading = false;
			
			// Remove the removable
			Shutdown();
			world.Remove(this);
		}
	}

	public static void RemovableReport(DEGameState world)
	{
		int totalRunes = 0;
		DEObject_Removable[] removables = world.GetObjects<DEObject_Removable>(null);
		for (int i = 0; i < removables.Length && removables[i] != null; ++i)
		{
			totalRunes += removables[i].runesToGive;
		}
		DEDebug.Log("Total removables: " + removables.Length + " Total runes: " + totalRunes);
	}
}
