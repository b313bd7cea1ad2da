using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for all structures that can be populated with units
/// </summary>
public abstract class DEObject_PopulatableStructure : DEObject_UnitStorage
{
    #region Members

        // Whether or not we've restored units to the UI handler
        private bool unitsRestored;
        #endregion

    /// <summary>
    /// Empty constructor
    /// </summary>
    protected DEObject_PopulatableStructure()
    {
    }

	/// <summary>
	/// Whether or not a structure can be populated with melee units
	/// </summary>
    public virtual bool allowMeleeUnits
    {
        get
        {
            return false;
        }
    }

    #region DEObject overrides

        /// <summary>
        /// Update the structure's state
        /// </summary>
        public override void Update()
        {
            base.Update();

            if (!unitsRestored)
            {
                RestoreUnits();
                unitsRestored = true;
            }
        }

        /// <summary>
        /// Handle an incoming message
        /// </summary>
        /// <param name="message">The message to be processed</param>
        /// <returns>Whether or not the message was processed</returns>
        public override bool ProcessMessage(DEObjectData message)
        {
            if (message.GetString("id") == "populate")
                return ProcessMessage_Populate(message);
            else if (message.GetString("id") == "empty")
                return ProcessMessage_Empty(message);

            return base.ProcessMessage(message);
        }

    #endregion

    #region Message processing

        /// <summary>
        /// Handle incoming request to populate a new unit into a structure.
        /// 
        /// Will populate a new unit into this structure that resembles the current
        /// unit in the current UIHandler_Housed
        /// </summary>
        /// <param name="message">The message</param>
        /// <returns>Whether or not the message was processed</returns>
        private bool ProcessMessage_Populate(DEObjectData message)
        {
            // Assume no unit
            HousedUnit candidate = null;
            
            // How many housing spaces can we utilize?
            int housingSpaceLeft = GetHousingSpaceLeft();
            
            // Get the selected unit descriptor
            DEObjectData data = message.GetData("unitDescriptor");
            if (data == null)
            {
                DEDebug.LogError("data is null");
                return false;   // message is corrupted
            }
            
            UnitDescriptor descriptor = new UnitDescriptor();
            if ( ! descriptor.LoadFromData(data))
            {
                DEDebug.LogError("Unable to restore unit descriptor");
                return false;   // message is corrupted
            }
            
            // Search the unit pool for a unit that is the same as the selected descriptor, and which fits
            // inside the buildings remaining housing space
            List<HousedUnit> units = world.ListAvailableUnits(false);   // Don't need supporting, only units of whom there are instantiated in the playfield
            for (int i = 0; i < units.Count; i++)
            {
                // If the unit type and unit level match, pick 1
                if (units[i].obj != null && units[i].objectTypeId == descriptor.objectTypeId && units[i].level == descriptor.level)
                {
                    HousedUnit unit = units[i];

                    // Buildings that don't allow melee units will always take melee units off the stack
                    // until there are no melee units on the stack
                    if (unit.obj.isRangedAttackUnit == false && allowMeleeUnits == false)
                    {
                        UserMessages.ReportId("ranged_attack_unit_required");
                        return false;
                    }

                    candidate = unit;
                    if (candidate.obj.spreadsheet.housingSpace <= housingSpaceLeft)
                        break;
                }
            }
            
            // If no unit found
            if (candidate == null || candidate.obj == null)
            {
                UserMessages.ReportId("no_unit_available");
                return false;
            }
            
            // If the unit won't fit in the building
            if (candidate.obj.spreadsheet.housingSpace > housingSpaceLeft)
            {
                UserMessages.ReportId("housing_space_not_enough");
                return false;
            }
            
            // Remove the unit from the pool
            if (world.HasUnit(candidate, true) == false)
            {
                DEDebug.LogError("Unable to re-house unit");
                return false;   // Unable to re-house unit
            }
            
            // Put the unit into this building
            if (this.HouseUnit(candidate.obj) == false)
            {
                DEDebug.LogError("Unable to house unit");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Process a message to empty the unit at the top of the stack
        /// </summary>
        /// <param name="message">The message to be processed</param>
        /// <returns>Whether or not the message was processed</returns>
        private bool ProcessMessage_Empty(DEObjectData message)
        {
            // If we have no units, we can't interpret the message
            if (housedUnits.Size() <= 0)
            {
                DEDebug.LogError("No units to empty");
                return false;
            }

            // Get the unit at the top of the stack
            HousedUnit hunit = housedUnits.GetAt(0);
            
            // Get some information about the unit
            DEObject_Unit unit = hunit.obj;
            if (unit == null)
            {
                DEDebug.LogWarning("Instantiated unit to be housed");
                unit = DEObjectFactory.Create<DEObject_Unit>(hunit.objectTypeId);
                unit.level = hunit.level;
            }

            // Get all of the barracks
            DEObject_Barracks[] barracks = world.GetObjects<DEObject_Barracks>(null, 4);
            
            // Did we place the units successfully?
            bool placedSuccessfully = false;
            
            // Search the barracks for some free housing
            for (int i = 0; barracks != null && i < barracks.Length; i++)
            {
                // What's the current barracks?
                DEObject_Barracks barrack = barracks[i];
                
                // If the current barracks is null, the pointer is empty
                if (barrack == null)
                    continue;
                
                // See if the unit will fit in that barracks
                if (barrack.GetHousingSpaceLeft() >= unit.spreadsheet.housingSpace)
                {
                    // Remove the unit from this structure
                    if (!HasUnit(hunit, true))
                        return false;
                    
                    // Put it in the barracks
                    if (!barrack.HouseUnit(unit))
                        return false;
                    
                    placedSuccessfully = true;
                    
                    // Make the unit go back to the IDLE state
                    unit.SetPosition(unit.position2D);
                    unit.stateMachine.SetState(StateId.IdleMove);
                    
                    // Stop searching
                    break;
                }
            }
            
            // If we could not place the unit, we have no housing space left
            if (!placedSuccessfully)
                UserMessages.ReportId("no_housing_space_left");

            return true;
        }
    #endregion 

    /// <summary>
	/// Should return a random atlas position within the bounds
	/// rectangle that is not taken by another unit
	/// </summary>
    public override Vector3 SelectRelativeIdlePositionForUnit(DEObject_Unit unit)
    {
        Priralin.UISprite intendedSprite = GetTextureAtlas().FindSprite(GetSpriteIdForCurrentLevel());

        if (intendedSprite != null && intendedSprite.geometryData != null &&
            intendedSprite.geometryData.pointCount > 0)
        {
            // default to first known null point
            bool hasNullPoint = false;
            Vector3 nullPoint = Vector3.zero;

            // iterate through position markers
            HousedUnits housedUnits = this.housedUnits;
            for (int geometryPointIndex = 0; geometryPointIndex < intendedSprite.geometryData.pointCount; geometryPointIndex++)
            {
                // Only return positions marked with the word slot
                UISprite3DPoint point = intendedSprite.geometryData.GetPointByIndex(geometryPointIndex);
                if (point.id == null || point.id.Contains("slot") == false)
                    continue;

                // if this marker is not claimed yet, use it; otherwise record it as a null point
                Vector3 pt = point.Get();
                bool isPointTaken = false;
                for (int i = 0; i < housedUnits.Size(); i++)
                {
                    HousedUnit hunit = housedUnits.GetAt(i);
                    if (hunit != null && hunit.obj != null)
                    {
                        if ((hunit.obj.position3D - (pt + this.position3D)).sqrMagnitude < 0.01f)
                        {
                            // is the unit the one we are looking for?
                            if (hunit.obj == unit)
                                return pt;

                            // the unit is a 3rd party; flag as being taken
                            isPointTaken = true;
                        }
                    }
                }

                // convenience: always return the first null pt if no units are there
                if (!isPointTaken && !hasNullPoint)
                {
                    hasNullPoint = true;
                    nullPoint = pt;
                }
            }

            // done if a point was null and none holds the unit
            if (hasNullPoint)
                    return nullPoint;
        }

        // return base implementation for assuming there are no slots to pick from
        return base.SelectRelativeIdlePositionForUnit(unit);
    }
}
