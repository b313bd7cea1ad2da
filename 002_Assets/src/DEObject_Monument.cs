/*
 * Implements a one-per-base decoration that can only be bought while the player's leaderboard
 * position is between 0 and requiredLeaderboardPosition. On the first Update outside battle mode
 * in which a leaderboard position is available, it compares that position with the limit. It then
 * switches between full and partial statue by setting level 1 or 2 and refilling hit points. Time
 * spent as a full statue is accumulated in previousTimeHeld, saved and restored with the state,
 * and shown in the info grid.
 */
using System;

public abstract class DEObject_Monument : DEObject_Decoration
{
    /// <summary>
    /// MaxValue until the monument first becomes a full statue; afterwards it marks the start of
    /// the current full-statue period.
    /// </summary>
    private DateTime dateObtained = DateTime.MaxValue;
    private TimeSpan previousTimeHeld = TimeSpan.Zero;

    /// <summary>
    /// Starts as NotSet, so the first successful check always counts as a change and sets the
    /// level.
    /// </summary>
    private MonumentState monumentState;

    /// <summary>
    /// Set only after a leaderboard lookup succeeds and never saved, so each loaded instance
    /// evaluates its state once.
    /// </summary>
    private bool updatedMonument = false;

    public DEObject_Monument()
    {
        shape = new FShape_Rect(new UnityEngine.Vector2(1, 1));
    }

    /// <summary>
    /// Example: 2 hours already banked and a full statue obtained 30 minutes ago gives 2h30m; a
    /// partial statue reports only the banked 2 hours.
    /// </summary>
    private TimeSpan totalTimeHeld
    {
        get
        {
            if (monumentState == MonumentState.FullStatue)
            {
                return previousTimeHeld.Add(world.now.Subtract(dateObtained));
            }
            else
            {
                return previousTimeHeld;
            }
        }
    }

    public abstract int requiredLeaderboardPosition
    {
        get;
    }

    public override UnityEngine.Vector2 gridArea
    {
        get
        {
            return new UnityEngine.Vector2(1, 1);
        }
    }

    public override DEObjectData Save()
    {
        DEObjectData deod = base.Save();

        deod.SetInt("monumentState", (int)monumentState);
        deod.SetDate("dateObtained", dateObtained);
        deod.SetTimeSpan("previousTimeHeld", previousTimeHeld);

        return deod;
    }

    public override bool Restore(DEObjectData data)
    {
        if (!base.Restore(data))
            return false;

        monumentState = (MonumentState)data.GetInt("monumentState");
        dateObtained = data.GetDate("dateObtained", DateTime.MaxValue);
        previousTimeHeld = data.GetTimeSpan("previousTimeHeld", TimeSpan.Zero);

        return true;
    }

    public override bool HasMaxQuantityBeenReached()
    {
        // If we already built this monument
        if (world.CountObjectsWithId(objectTypeId) > 0)
            return true;

        // We must be in the top spots
        int position = -1;
        world.GetLeaderboardPosition(out position);

        // Example with requiredLeaderboardPosition 3: position 4 blocks building, and so does -1;
        // the bool result of the lookup is not consulted here.
        if (position < 0 || position > requiredLeaderboardPosition)
            return true;

        return false;
    }

    public override string GetShopWindowText()
    {
        if (world.CountObjectsWithId(objectTypeId) > 0)
            return Priralin.UIText.Get("monument_already_acquired");
        return null;
    }

    public override void Update()
    {
        base.Update();

        if (!world.battleMode)
            UpdateMonumentState();
    }

    private void UpdateMonumentState()
    {
        MonumentState newMonumentState = MonumentState.FullStatue;

        int leaderboardPlace = -1;

        if (!updatedMonument)
        {
            if (world.GetLeaderboardPosition(out leaderboardPlace))
            {
                if (leaderboardPlace < 0 || leaderboardPlace > requiredLeaderboardPosition)
                {
                    newMonumentState = MonumentState.PartialStatue;
                }
                else
                {
                    newMonumentState = MonumentState.FullStatue;
                }

                if (newMonumentState != monumentState)
                {
                    if (newMonumentState == MonumentState.FullStatue)
                    {
                        dateObtained = world.now;

                        // This will make it turn into full statue
                        level = 1;
                        hitPoints = CalcMaxHitPoints();
                    }

                    if (newMonumentState == MonumentState.PartialStatue)
                    {
                        // If dateObtained is still MaxValue the span is negative, so the check
                        // below adds nothing to previousTimeHeld.
                        TimeSpan timeAchieved = world.now.Subtract(dateObtained);

                        if (timeAchieved.TotalMinutes > 0)
                        {
                            previousTimeHeld = previousTimeHeld.Add(timeAchieved);
                        }

                        // This will make it turn into partial statue
                        level = 2;
                        hitPoints = CalcMaxHitPoints();
                    }

                    monumentState = newMonumentState;
                }

                updatedMonument = true;
            }
        }
    }

    public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
    {
        base.PopulateInfoGrid(addContentLine, forUpgrade);

        // The value delegate reads totalTimeHeld each time the row is shown, so a full statue's
        // time keeps growing on screen.
        addContentLine(Priralin.UIText.Get("time_held"), delegate
        {
            return RenderObject_TimeDisplay.TimeSpanToUserFriendlyString(totalTimeHeld, true);
        }, false);
    }

    private enum MonumentState
    {
        NotSet, FullStatue, PartialStatue
    }
}
