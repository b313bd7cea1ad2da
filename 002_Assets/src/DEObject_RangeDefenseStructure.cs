/// <summary>
/// Base for defensive structures that attack at range, computing damage per second as the level's
/// spreadsheet value plus CalcDamageBonus. PopulateInfoGrid adds damage and attack range rows after
/// the base rows: for an upgrade it reads each spreadsheet value, raises level by one to read the
/// next level's value, then lowers it again so the structure ends unchanged, and passes both
/// numbers to UpgradeDeltaDelegate. The bonus and total rows appear only when the bonus is above
/// zero. Outside the upgrade view the rows use delegates, so values are read whenever the grid asks
/// for them.
/// </summary>
public abstract class DEObject_RangeDefenseStructure : DEObject_Structure
{
    protected DEObject_RangeDefenseStructure()
    {
    }

    public override bool isDefensive
    {
        get
        {
            return true;
        }
    }

    protected int CalcDamageBonus()
    {
        return 0;
    }

    protected int CalcDamagePerSecond()
    {
        return spreadsheet.damagePerSecond + CalcDamageBonus();
    }

    #region DEObject_Structure overrides

        public override void PopulateInfoGrid(PopulateInfoGridDelegate addContentLine, bool forUpgrade)
        {
            base.PopulateInfoGrid(addContentLine, forUpgrade);

            if (forUpgrade)
            {
                int current = spreadsheet.damagePerSecond;

                level++;

                int next = spreadsheet.damagePerSecond;

                level--;
                
                addContentLine(Priralin.UIText.Get("damage_per_second"), UpgradeDeltaDelegate(current, next), false);

                // Damage Bonus

                current = this.CalcDamageBonus();

                level++;
                next = this.CalcDamageBonus();
                level--;

                if(next > 0)
                {
                    addContentLine(Priralin.UIText.Get("damage_bonus"), UpgradeDeltaDelegate(current, next), false);

                    current = CalcDamagePerSecond();

                    level++;
                    next = this.CalcDamagePerSecond();
                    level--;

                    addContentLine(Priralin.UIText.Get("damage_total"), UpgradeDeltaDelegate(current, next), false);
                }
                                
                addContentLine(null, null, true);
                
                current = (int)spreadsheet.attackRange;
                
                level++;
                next = (int)spreadsheet.attackRange;
                level--;
                
                addContentLine(Priralin.UIText.Get("attack_range"), UpgradeDeltaDelegate(current, next), false);
            }
            else
            {
                addContentLine(Priralin.UIText.Get("damage_per_second"), delegate
                {
                    return spreadsheet.damagePerSecond.ToString();
                }, false);

                // Damage Bonus
                if (this.CalcDamageBonus() > 0)
                {
                    addContentLine(Priralin.UIText.Get("damage_bonus"), delegate
                    {
                        return "#FFFF00FF" + "+" + this.CalcDamageBonus().ToString();
                    }, false);
                    addContentLine(Priralin.UIText.Get("damage_total"), delegate
                    {
                        return "#55FF55FF" + "+" + this.CalcDamagePerSecond().ToString();
                    }, false);                        
                }            
                
                addContentLine(null, null, true);
                
                addContentLine(Priralin.UIText.Get("attack_range"), delegate
                {
                    return spreadsheet.attackRange.ToString();
                }, false);
            }
        }

    #endregion
}
