/*
 * Holds the timed list of units waiting to be trained and turns finished entries into units housed
 * in barracks. Each item stores when its training started and is saved with that date. Update
 * measures the time since the head item started and trains as many items as that time covers, one
 * after another. Each next item's start is moved to the moment the previous one finished. The
 * remaining methods use the same start dates and spreadsheet training times to report progress,
 * time left and whether there is housing space.
 */
using UnityEngine;
using System;

public class TrainingQueueItem : UnitDescriptor {
	public DateTime dateTimeStarted;

	public TrainingQueueItem() {
	}

	public override DEObjectData ToData() {
		DEObjectData data = base.ToData();
		data.SetDate( "dateTimeStarted", dateTimeStarted );
		return data;
	}

	/// <summary>
	/// The start date is read only when the base load succeeds, so a failed load leaves it
	/// untouched.
	/// </summary>
	public override bool LoadFromData( DEObjectData data ) {
        if( base.LoadFromData( data ) ) {
		    dateTimeStarted = data.GetDate( "dateTimeStarted" );
            return true;
        }
        return false;
	}

	public override string ToString() {
		string str = base.ToString();
		str += "  dateTimeStarted=" + dateTimeStarted + "\n";
		return str;
	}
}

public class TrainingQueue : UnitDescriptorList<TrainingQueueItem> {
	
	DEObject_Barracks[] barracksList;

    public TrainingQueue() {
    }

    public void Update( DEGameState world, Vector2 trainingCampPosition ) {
        if( Size() == 0 ) {
            return;
        }
        TrainingQueueItem curItem = GetAt( 0 );
        DateTime last = curItem.dateTimeStarted;
        // Elapsed time for the whole run. Each trained unit's training time is taken out of it, so
        // several units can finish in one call after a long absence.
        TimeSpan delta = world.now.Subtract( last );

        SpreadsheetHelper_Int finder = new SpreadsheetHelper_Int();
        // Refills the cached array. The loops below stop at the first null entry.
        barracksList = world.GetObjects<DEObject_Barracks>( barracksList, 4 );

        while( Size() > 0 ) {
            curItem = GetAt( 0 );
            // An item whose spreadsheet cannot be set up is dropped, and the loop moves on to the
            // next one.
            if( !finder.Configure( curItem.objectTypeId, curItem.level ) ) {
                DEDebug.LogError( "Unable to create unit: " + curItem.objectTypeId );
                RemoveAt( 0 );
                continue;
            }
            if( finder.timeToTrain.TotalSeconds > delta.TotalSeconds ) {
                break;
            }
            bool unitCreated = false;
            for( int a = 0; a < barracksList.Length && barracksList[ a ] != null; a++ ) {
                DEObject_Barracks barracks = barracksList[ a ];
                if( barracks.HasHousingSpace( finder.housingSpace ) ) {
                    DEObject_Unit newUnit = DEObjectFactory.Create<DEObject_Unit>( curItem.objectTypeId );
                    newUnit.SetPosition( trainingCampPosition );
                    newUnit.level = curItem.level;

                    if( barracks.HouseUnit( newUnit ) ) {
                        AudioManager.Play( "game_training_complete", trainingCampPosition );

                        // For example, 100s elapsed with a 30s unit leaves 70s for the next item
                        // in the queue.
                        delta = delta.Subtract( newUnit.spreadsheet.timeToTrain );
                        RemoveAt( 0 );
                        // Less than a second left over means the unit has only just finished, so
                        // it is handled at the camp. More time left over means it finished while
                        // the player was away, so it is placed straight at an idle spot.
                        if( delta.TotalSeconds < 1 ) {
                            DEObject_Workshop workshop = world.RetrieveFirst<DEObject_Workshop>();
                            if( DE.isGC && workshop != null ) {
                                workshop.CommissionUnit( newUnit );
                            }
                            else {
                                // no workshop? just set its position where it is
                            newUnit.SetPosition( trainingCampPosition );
                            }
                        } else {
                            newUnit.GoToNewIdlePosition();
                        }

                        if( Size() > 0 ) {
                            // The next item is treated as starting when this one finished, not
                            // when Update ran.
                            last = last.Add( newUnit.spreadsheet.timeToTrain );
                            GetAt( 0 ).dateTimeStarted = last;
                        }
                        unitCreated = true;
                        break;
                    }
                }
            }
            if( unitCreated ) {
                continue;
            }
            // Stop retraining once all barracks are full
            curItem.dateTimeStarted = world.now.Subtract( finder.timeToTrain );
            break;
        }
    }

    /// <summary>
    /// An empty queue always returns true. Otherwise it returns true when any barracks has room for
    /// the head item's housing space.
    /// </summary>
    public bool WorldHasSpaceForNextUnit( DEGameState world ) {
        if( Size() == 0 ) {
            return true;
        }
        TrainingQueueItem curTrainItem = GetAt( 0 );
        SpreadsheetHelper_Int spreadsheetFinder = new SpreadsheetHelper_Int();
        spreadsheetFinder.Configure( curTrainItem.objectTypeId, curTrainItem.level );

        barracksList = world.GetObjects<DEObject_Barracks>( barracksList, 4 );
        for( int a = 0; barracksList != null && a < barracksList.Length; a++ ) {
            if( barracksList[a] != null && barracksList[ a ].GetHousingSpaceLeft() >= spreadsheetFinder.housingSpace ) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// This is elapsed time divided by training time. For example, 15s of a 60s unit gives 0.25.
    /// The value is not capped, so it can go above 1 while a unit waits for space.
    /// </summary>
    public float CalcPercentageCompleteNextItem( DEGameState world ) {
        if( Size() == 0 ) {
            return 0f;
        }
        TrainingQueueItem curItem = GetAt( 0 );
        
        SpreadsheetHelper_Int spreadsheetFinder = new SpreadsheetHelper_Int( curItem.objectTypeId, curItem.level );
        float count = ( float )spreadsheetFinder.timeToTrain.TotalSeconds;
        DateTime last = curItem.dateTimeStarted;

        DateTime timeNow = world.now;
        double secondsSinceNow = timeNow.Subtract( last ).TotalSeconds;
        float seconds = ( float )secondsSinceNow;
        
        if( seconds <= 0.001f ) {
            return 0f;
        }
        return seconds / count;
    }

    /// <summary>
    /// Goes negative once the head item is overdue.
    /// </summary>
    public TimeSpan TimeLeftNextItem( DEGameState world ) {
        if( Size() == 0 ) {
            return TimeSpan.Zero;
        }
        TrainingQueueItem curItem = GetAt( 0 );

        SpreadsheetHelper_Int spreadsheetFinder = new SpreadsheetHelper_Int( curItem.objectTypeId, curItem.level );
        DateTime last = curItem.dateTimeStarted;

        DateTime timeNow = world.now;
        TimeSpan elapsedTime = timeNow.Subtract( last );

        return spreadsheetFinder.timeToTrain.Subtract( elapsedTime );
    }

    /// <summary>
    /// The sum of all training times, minus the time already spent on the head item. For example,
    /// queued units of 30s and 60s, with the head started 10s ago, give 80s.
    /// </summary>
    public TimeSpan CalcTimeLeftForAllQueuedUnits( DEGameState world ) {
        TimeSpan delta = TimeSpan.Zero;
        for( int a = 0; a < Size(); a++ ) {
            TrainingQueueItem trainItem = GetAt( a );

            SpreadsheetHelper_Int spreadsheetFinder = new SpreadsheetHelper_Int( trainItem.objectTypeId, trainItem.level );
            delta = delta.Add( spreadsheetFinder.timeToTrain );
        }
        if( Size() > 0 ) {
            delta = delta.Subtract( world.now.Subtract( GetAt( 0 ).dateTimeStarted ) );
        }
        return delta;
    }
}
