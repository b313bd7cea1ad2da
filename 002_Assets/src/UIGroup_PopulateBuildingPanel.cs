/*
 * A unit selection bar that places units from the town's available list into the selected storage
 * building. Show records the first selected structure and calls base.Show only if it is unit
 * storage. Update clears the panel flag once the selection moves away from that building. Each
 * click takes one unit and sends a "populate" message, and the unit goes back into the list if
 * sending fails.
 */
using Priralin;
using System.Collections.Generic;

public class UIGroup_PopulateBuildingPanel : UIGroup_UnitSelectionBar
{
	private DEObject_UnitStorage unitStorage;

	public override bool ShouldBeVisible()
	{
		if (UIGroupState.populateBuildingPanelOpen && !UIGroupState.fullScreenUIOpen)
		{
			return !UIGroupState.popUpWindowOpen;
		}
		return false;
	}

	public override void Show()
	{
		// When the first selected structure is not unit storage, unitStorage stays null and the
		// base bar is not built.
		unitStorage = ((Input_StructureMovement.GetSelectedStructures().Count <= 0) ? null : (Input_StructureMovement.GetSelectedStructures()[0] as DEObject_UnitStorage));
		if (unitStorage != null)
		{
			base.Show();
		}
	}

	public override void Update()
	{
		base.Update();
		// When unitStorage is null, any non-empty selection also differs from it, so the flag is
		// cleared on the next Update.
		if (Input_StructureMovement.GetSelectedStructures().Count == 0 || Input_StructureMovement.GetSelectedStructures()[0] != unitStorage)
		{
			UIGroupState.populateBuildingPanelOpen = false;
		}
	}

	protected override Dictionary<string, UnitQuantity> GetAvailableUnitsList()
	{
		return UnitQuantity.MakeAvailableUnitsList(UIGroup.GetScreen<GameScreen_Town_Home>().world);
	}

	protected override void ClickHandler(UnitQuantity unitQuantity, UIControl_Container button)
	{
		if (unitStorage == null)
		{
			DEDebug.LogError.Invoke("unitStorage is null");
			return;
		}
		if (unitQuantity.Peek() == null)
		{
			DEDebug.LogError.Invoke("unitQuantity.Peek() is null");
			return;
		}
		// A click on a type with no units left does nothing.
		if (unitQuantity.current > 0)
		{
			UnitDescriptor unitDescriptor = unitQuantity.GetAndRemoveNext();
			DEObjectData message = new DEObjectData();
			message.SetString("id", "populate");
			message.SetInt("objectId", unitStorage.id);
			message.SetData("unitDescriptor", unitDescriptor.ToData());
			// The descriptor is removed before sending and added back when sending returns false,
			// so the count is not lost.
			if (!GameScreen_Town_Home.sendMessageFunc.Invoke(message, false))
			{
				unitQuantity.Add(unitDescriptor);
			}
		}
	}
}
