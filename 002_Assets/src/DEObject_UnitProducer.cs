/*
 * Keeps a queue of units in training and acts on two messages. "train" checks the unit, capacity
 * and upgrade state, charges its cost and appends an item stamped with the current time;
 * "finishTrainingNow" charges runes, moves the first item's start back by the time left and
 * updates the queue at once. The queue is updated only outside battle mode and saved only while it
 * holds items.
 */
using System;
using UnityEngine;

/// <summary>
/// A structure that trains units. Trained units go to the barracks.
/// </summary>
public abstract class DEObject_UnitProducer : DEObject_Structure
{
    protected TrainingQueue trainingQueue = new TrainingQueue();

    public int capacityUsed
    {
        get
        {
            int used = 0;
            for (int i = 0; i < trainingQueue.Size(); i++)
            {
                TrainingQueueItem item = trainingQueue.GetAt(i);
                // Capacity counts housing space, looked up for each item at its queued level:
                // items of space 2 and 5 use 7.
                used += new SpreadsheetHelper_Int(item.objectTypeId, item.level).housingSpace;
            }
            return used;
        }
    }

    public TimeSpan timeLeftNextItem
    {
        get { return trainingQueue.TimeLeftNextItem(world); }
    }

    public float percentageCompleteNextItem
    {
        get { return trainingQueue.CalcPercentageCompleteNextItem(world); }
    }

    public bool IsTrainingComplete()
    {
        return trainingQueue.Size() == 0;
    }

    public int CalcRunesToFinishTrainingNow()
    {
        // nothing to pay (and no button) while no barracks has room for the next unit
        return trainingQueue.WorldHasSpaceForNextUnit(world) ? DECurrencyCalculator.TimeToPremiumCurrency(trainingQueue.CalcTimeLeftForAllQueuedUnits(world).TotalHours) : 0;
    }

    // units are trained at the level the workshop has researched
    int GetTrainingLevel(string objectTypeId)
    {
        DEObject_Workshop workshop = world.RetrieveFirst<DEObject_Workshop>();
        // Without a workshop every unit trains at level 1.
        return workshop != null ? workshop.GetCurrentTechLevelForObjectType(objectTypeId) : 1;
    }

    public bool CanTrainUnit(string objectTypeId)
    {
        SpreadsheetHelper_Int unitSpreadsheet = new SpreadsheetHelper_Int();
        if (!unitSpreadsheet.Configure(objectTypeId, GetTrainingLevel(objectTypeId)))
        {
            return false;
        }
        // The check is inclusive: with capacity 20 and 15 used, a unit of space 5 fits and one of
        // space 6 does not.
        return capacityUsed + unitSpreadsheet.housingSpace <= spreadsheet.capacity;
    }

    public override void Update()
    {
        base.Update();
        if (!world.battleMode)
        {
            trainingQueue.Update(world, position2D);
        }
    }

    public override bool ProcessMessage(DEObjectData message)
    {
        if (message.GetString("id") == "train")
        {
            return ProcessMessage_Train(message.GetString("objectTypeId"));
        }
        else if (message.GetString("id") == "finishTrainingNow")
        {
            return ProcessMessage_FinishTrainingNow();
        }
        return base.ProcessMessage(message);
    }

    bool ProcessMessage_Train(string objectTypeId)
    {
        DEObject_Unit unit = DEObjectFactory.Create<DEObject_Unit>(objectTypeId);
        // The unit object is made only to check that the id names a unit and to price it; it is
        // not added to the world.
        if (unit == null || upgrading || !CanTrainUnit(objectTypeId))
        {
            DEDebug.LogError("Unable to train unit " + objectTypeId);
            return false;
        }
        unit.level = GetTrainingLevel(objectTypeId);

        int amount;
        string icon;
        DECurrencyType currencyType;
        if (!DEObject.GetCurrencyAmountTypeAndIcon(unit, out amount, out icon, out currencyType))
        {
            return false;
        }
        // The queue item is added only after the payment succeeded, so a failed payment leaves the
        // queue unchanged.
        bool paid = currencyType == DECurrencyType.CurrencyP ? world.DeductRunes(amount) : world.DeductCurrency(currencyType, amount);
        if (!paid)
        {
            DEDebug.LogError("Not enough currency to train " + objectTypeId);
            return false;
        }

        TrainingQueueItem item = new TrainingQueueItem();
        item.objectTypeId = objectTypeId;
        item.level = unit.level;
        item.dateTimeStarted = world.now;
        trainingQueue.Add(item);
        return true;
    }

    bool ProcessMessage_FinishTrainingNow()
    {
        // Runes are deducted only once the queue is non-empty and a barracks has room, since ||
        // stops at the first true condition.
        if (trainingQueue.Size() == 0 || !trainingQueue.WorldHasSpaceForNextUnit(world) || !world.DeductRunes(CalcRunesToFinishTrainingNow()))
        {
            return false;
        }
        // Moving the first item's start back by the total time left makes every time measured from
        // it longer by that amount.
        trainingQueue.GetAt(0).dateTimeStarted = trainingQueue.GetAt(0).dateTimeStarted.Subtract(trainingQueue.CalcTimeLeftForAllQueuedUnits(world));
        trainingQueue.Update(world, position2D);
        return true;
    }

    public override DEObjectData Save()
    {
        DEObjectData data = base.Save();
        if (trainingQueue.Size() > 0)
        {
            data.SetData("trainingQueue", trainingQueue.Save());
        }
        return data;
    }

    public override bool Restore(DEObjectData data)
    {
        if (!base.Restore(data))
        {
            return false;
        }
        // A fresh queue replaces the old one, so data without trainingQueue leaves the producer
        // with an empty queue.
        trainingQueue = new TrainingQueue();
        if (data.ContainsKey("trainingQueue"))
        {
            trainingQueue.Restore(data.GetData("trainingQueue"));
        }
        return true;
    }
}
