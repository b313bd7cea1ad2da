/*
 * Handles a group's troop requests and unit transfers. A request is free once 30 minutes have
 * passed since the last one; otherwise it costs runes per remaining housing space, and it only
 * records the request time. Outgoing dispatch_units messages are first checked against the world's
 * available units, after which each unit is unhoused and sent walking off to be removed. Incoming
 * receive_troops messages instantiate units and house them here. GroupDispatchUnitsMessages merges
 * consecutive dispatches for the same request, and the housing space donated or received is added
 * to the world's game stats.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Priralin;

//a DemExp embassy
public class DEObject_Embassy : DEObject_Bunker
{
	/// <summary>
	/// MinValue means no request has been made yet, which makes the first request free.
	/// </summary>
	private DateTime lastTroopRequestTime = DateTime.MinValue;

	//Used by client for client-side calculations, we don't want the round trip for sending to server and back.
	public TimeSpan timeToNextRequest
	{
		get
		{
			var intervalTs = new System.TimeSpan(0, minutesBetweenTroopRequests, 0);
			// This is the interval minus the elapsed time, and it goes negative once the interval
			// has passed, e.g. 40 minutes after a request gives -10 minutes.
			return intervalTs.Subtract(world.now.Subtract(lastTroopRequestTime));
		}
	}

	public int minutesUntilFreeRequest //convenience method
	{
		// Clamped to 0..30: 12 minutes after a request gives 18, and anything past 30 minutes
		// gives 0.
		get { return DE.Clamp(minutesBetweenTroopRequests - (int)world.now.Subtract(lastTroopRequestTime).TotalMinutes, 0, minutesBetweenTroopRequests); }
	}

	public const int specialCurrencyCostToRequestNowPerHousingSpace = 2;
	public const int minutesBetweenTroopRequests = 30;
	public const int requiredCurrency = 40000;

	public int totalCostToRequestNow
	{
		get
		{
			if (minutesUntilFreeRequest == 0)
			{
				return 0;
			}
			// E.g. 10 housing spaces left cost 20.
			return GetHousingSpaceLeft()*specialCurrencyCostToRequestNowPerHousingSpace;
		}
	}

	public List<HousedUnit> forcesToDeploy;
	public bool hasUsedAttack = false;

	public DEObject_Embassy()
	{
		shape = new FShape_Rect(new Vector2(3, 3));
	}

	public override string objectTypeId
	{
		get { return "embassy"; }
	}

	public static string spreadsheetName
	{
		get { return "Spreadsheets/Structures/Embassy"; }
	}

	public override Vector2 gridArea
	{
        get { return new Vector2(4, 4); }
	}

	public bool DeductCurrencyForGroupCreation()
	{
		// Fails when the world cannot pay 40000 Currency0, and reports that cost to the user.
		if (!world.DeductCurrency(DECurrencyType.Currency0, requiredCurrency))
		{
			UserMessages.Report(UIText.Get("cost_create_alliance", requiredCurrency.ToString()));
			return false;
		}

		return true;
	}

	public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
	{
		base.PopulateInfoGrid(addContentLine, forUpgrade);

		if (forUpgrade)
		{
			// Reads the next level's range by raising level for the spreadsheet lookup and
			// lowering it straight after, so level is left unchanged.
			var prevRange = (int)spreadsheet.attackRange;
			level++;
			var nextRange = (int)spreadsheet.attackRange;
			level--;

			addContentLine(
				UIText.Get("attack_range"), 
				UpgradeDeltaDelegate(prevRange, nextRange)
				);
		}
		else
		{
			addContentLine(UIText.Get("attack_range"), () => spreadsheet.attackRange.ToString());
		}
	}

	#region Save/Restore

	public override DEObjectData Save()
	{
		DEObjectData dEObjectData = base.Save();
		dEObjectData.SetDate("lastTroopRequestTime", lastTroopRequestTime);
		return dEObjectData;
	}

	public override bool Restore(DEObjectData data)
	{
		if (!base.Restore(data))
		{
			return false;
		}

		// A missing date falls back to MinValue, so the next request counts as free.
		lastTroopRequestTime = data.GetDate("lastTroopRequestTime", DateTime.MinValue);

		// Rebuilt from the restored housedUnits so that it mirrors what the embassy currently
		// holds.
		forcesToDeploy = new List<HousedUnit>();
		for (int i = 0; housedUnits != null && i < housedUnits.Size(); i++)
		{
			forcesToDeploy.Add(housedUnits.GetAt(i));
		}

		return true;
	}

	#endregion Save/Restore

	public override bool ProcessMessage(DEObjectData message)
	{
		var msgId = message.GetString("id");
		if (msgId == "request_troops")
		{
			// Requires group membership, and when the request is free the deduction is 0.
			if (world.groupId > 0 && world.DeductRunes(totalCostToRequestNow))
			{
				return DoTroopRequest(message.GetString("requestText"));
			}

			DEDebug.LogError("Unable to complete troop request!");
			return false;
		}
		if (msgId == "dispatch_units")
		{    
			return ProcessDispatchUnitsMessage(message);
		}
		if (msgId == "receive_troops")
		{
			return ProcessReceiveTroopsMessage(message);
		}
		return base.ProcessMessage(message);
	}

	private bool DoTroopRequest(string requestText)
	{
		// Only the time is recorded, which starts the next 30-minute wait.
		lastTroopRequestTime = world.now;
		return true;
	}

	public static void GroupDispatchUnitsMessages(DEObjectData messages, int startingIndex)
	{
		// Messages are keyed "0", "1", ... in order, and only adjacent pairs are compared.
		var i = startingIndex;
		while (messages.ContainsKey(i.ToString()) && messages.ContainsKey((i + 1).ToString()))
		{
			var m1 = messages.GetData(i.ToString());
			var m2 = messages.GetData((i + 1).ToString());
			// Merges only when both messages are dispatch_units for the same troopRequestId, e.g.
			// A(5), B(5), C(7) become A+B(5), C(7).
			if (m1.GetString("id") == "dispatch_units" && m2.GetString("id") == "dispatch_units" && m1.GetInt("troopRequestId") == m2.GetInt("troopRequestId"))
			{
				//yep, combine the two requests
				var index = 1;
				// Finds the first free unit slot in m1 counting from 1, e.g. an m1 with "0" to "2"
				// gives 3, and m2's units are appended from there.
				while (m1.ContainsKey(index.ToString()))
				{
					index++;
				}
				for (var k = 0; m2.ContainsKey(k.ToString()); k++, index++)
				{
					m1.SetData(index.ToString(), m2.GetData(k.ToString()));
				}
				messages.SetData(i.ToString(), m1);
				messages.RemoveKey((i + 1).ToString());
				// Shifts every later message down one key and drops the now-duplicated last key,
				// which keeps the keys contiguous.
				var j = i + 2;
				while (messages.ContainsKey(j.ToString()))
				{
					messages.SetData((j - 1).ToString(), messages.GetData(j.ToString()));
					j++;
				}
				messages.RemoveKey((j - 1).ToString());
			}
			else
			{
				// i advances only when no merge happened, so a run of matching messages collapses
				// into one.
				i++;
			}
		}
	}

	//make sure the sending player actually has the units they say they do

	private bool WorldContainsUnitsToDispatch(DEObjectData dispatchUnitsMessage)
	{
		// A fresh list is used up as matches are found, so two identical entries need two separate
		// units.
		var availableUnits = world.ListAvailableUnits(false);

		var index = 0;
		while (dispatchUnitsMessage.ContainsKey(index.ToString()))
		{
			var unitAndPosition = dispatchUnitsMessage.GetData(index.ToString());
			var descriptor = UnitDescriptor.FromData(unitAndPosition);

			if (descriptor == null)
			{
				DEDebug.LogError("Unable to restore unit descriptor");
				return false;
			}

			bool didFind = false;
			var index2 = 0;
			for (; index2 < availableUnits.Count; ++index2)
			{
				if (availableUnits[index2].objectTypeId == descriptor.objectTypeId &&
					availableUnits[index2].level == descriptor.level)
				{
					availableUnits.RemoveAt(index2);
					didFind = true;
					break;
				}
			}

			if (!didFind)
			{
				DEDebug.LogError("Unable to find unit to be sent! " + descriptor.ToString());
				return false;
			}

			++index;
		}
		return true;
	}

	private bool ProcessDispatchUnitsMessage(DEObjectData dispatchUnitsMessage)
	{
		// ensure caller has these units
		// if failed, abort now - otherwise continue
		if (!WorldContainsUnitsToDispatch(dispatchUnitsMessage))
		{
			DEDebug.LogError("ProcessDispatchUnitsMessage - Unable to verify that world contains units to be sent. Request to send troops failed.");
			return false;
		}

		int numSucceeded = 0;
		bool success = true;
		var index = 0;
		while (dispatchUnitsMessage.ContainsKey(index.ToString()))
		{
			var unitAndPosition = dispatchUnitsMessage.GetData(index.ToString());
			var housingSpaceUsed = DonateUnitLocal(unitAndPosition);
			// A failure stops the loop, and units already dispatched stay dispatched and are still
			// counted below.
			if (housingSpaceUsed <= 0)
			{
				success = false;
				break;
			}
			numSucceeded += housingSpaceUsed;
			++index;
		}

		// The count is in housing space, not in units.
		world.gameStats.donatedTroops += numSucceeded;

		return success;
	}

	private bool ProcessReceiveTroopsMessage(DEObjectData receiveUnitsMessage)
	{
		int numReceived = 0;
		var index = 0;
		while (receiveUnitsMessage.ContainsKey(index.ToString()))
		{
			var descriptor = UnitDescriptor.FromData(receiveUnitsMessage.GetData(index.ToString()));
			if (descriptor == null)
			{
				DEDebug.LogError("ProcessReceiveTroopsMessage - error deserializing descriptor");
			}
			else
			{
				var unit = descriptor.Instantiate();

				// Entries that cannot be instantiated or housed are removed from the message, and
				// index steps back so the item shifted into this slot is not skipped. Descriptors
				// that fail to deserialize are only logged and stay in place.
				if (unit == null || !HouseUnit(unit))
				{
					DEDebug.LogError("Error housing unit: " + (unit != null ? unit.ToString() : descriptor.ToString()));
					receiveUnitsMessage.RemoveIndexedDataItem(index);
					index--; //next iteration will be the item at the current index
				}
				else
				{
					// The unit is placed near (0, 49) with random offsets scaled by 2.
					Vector2 unitPosition = new Vector2((world.random.next * 2), 49f-(world.random.next * 2)); //right now we instantiate units out of the world, we have no laying in wait area per structure. However, it's just a matter of just setting a bunch of individual positions within the area of the structure that don't overlap with any other structures.

					unit.SetPosition(unitPosition);
					unit.stateMachine.SetState(StateId.IdleMove);

					UserMessages.Report(UIText.Get("request_troops_receive", receiveUnitsMessage.GetString("sender"), unit.spreadsheet.niceName));

					numReceived += unit.spreadsheet.housingSpace;
				}
			}
			++index;
		}
		world.gameStats.receivedTroops += numReceived; //need to record these so we can award achievements for units received
		// Returns true even when some entries failed.
		return true;
	}

		private int DonateUnitLocal(DEObjectData descriptorData)
		{
			var unit = LocateAndUnhouseUnit(descriptorData);

			if (unit == null)
			{
				DEDebug.LogError("DoUnitDispatch - failed locating unit");
				return 0;
			}

			// The unit leaves on foot: its idle target is fixed at (49, 0), and reaching it
			// removes the unit from the world. A unit without that state is removed at once, but
			// its housing space is still returned.
			var idleState = unit.stateMachine.Find(StateId.IdleMove).obj as UnitState_IdleMove;
			if (idleState == null)
			{
				DEDebug.LogError("Unit doesn't have the UnitState_IdleMove state! Killing it immediately.");
				unit.RemoveFromWorld();
			}
			else
			{
				idleState.selectIdlePositionFunc = (DEObject_Unit owner, out Vector3 pos) =>
				{
					pos = new Vector2(49f, 0f);
					return true;
				};
				idleState.reachDestinationFunc = () =>
				{
					unit.RemoveFromWorld();
				};
				unit.stateMachine.SetState(StateId.IdleMove);
			}
			
			return unit.spreadsheet.housingSpace;
		}

		private DEObject_Unit LocateAndUnhouseUnit(DEObjectData unitDescriptorData)
		{
			HousedUnit unitToUnhouse = null;
				var descriptor = UnitDescriptor.FromData(unitDescriptorData);
				if (descriptor == null)
				{
					DEDebug.LogError("Unable to restore unit descriptor");
					return null;
				}
			var availableUnits = world.ListAvailableUnits(false);
			for (int j = 0; j < availableUnits.Count; ++j)
				{
				// Takes the first available unit that has a live object and matches both type and
				// level.
				if (availableUnits[j].obj != null &&
					availableUnits[j].objectTypeId == descriptor.objectTypeId &&
					availableUnits[j].level == descriptor.level)
				{
					unitToUnhouse = availableUnits[j];
						break;
					}
				}

			if (unitToUnhouse == null || unitToUnhouse.obj == null)
				{
			DEDebug.LogError("Unable to locate unit to dispatch!!");
					return null;
				}

			// Checks world.HasUnit with true before detaching, and a failure leaves the unit
			// housed.
			if (!world.HasUnit(unitToUnhouse, true))
					{
						DEDebug.LogError("Unable to re-house unit");
				return null;
			}

			// Clearing house detaches the unit from its storage before it is sent off.
			unitToUnhouse.obj.house = null;
			return unitToUnhouse.obj;
		}		
	}
