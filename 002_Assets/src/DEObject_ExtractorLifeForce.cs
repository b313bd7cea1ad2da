/// <summary>
/// Extractor for LifeForce that uses a 4x4 shape and grid area when DE.isGC and the base 3x3
/// otherwise. It handles the collect message through the shared collect path and supplies its own
/// sound and need-storage message.
/// </summary>
public class DEObject_ExtractorLifeForce : DEObject_Extractor
{ 
    public DEObject_ExtractorLifeForce() : base(DECurrencyType.LifeForce)
	{
		if (DE.isGC)
		{
			shape = new FShape_Rect(new UnityEngine.Vector2(4, 4));
		}
	}

    public override string objectTypeId
    {
		get { return "extractorLifeForce"; }
    }

	public static string spreadsheetName
	{
		get { return "Spreadsheets/Structures/ExtractorLifeForce"; }
	}

	public override UnityEngine.Vector2 gridArea
	{
		get { return DE.isGC ? new UnityEngine.Vector2(4, 4) : base.gridArea; }
	}

		public override bool ProcessMessage(DEObjectData message)
		{
		if (message.GetString("id") == "collect")
			{
			ProcessCollectMessage(DECurrencyType.LifeForce);
			return true;
			}

			return base.ProcessMessage(message);
		}
	
	protected override void PlayCollectSound()
	{
		AudioManager.Play("ui_collect_life_force");
	}

	protected override void ReportNeedStorage()
	{
		UserMessages.ReportId("need_lifeforce_storage");
	}
}
