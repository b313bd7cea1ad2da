/// <summary>
/// Extractor for Currency0 that answers collect through the shared collect path with its own sound
/// and keeps the base's empty need-storage report.
/// </summary>
public class DEObject_ExtractorSilver : DEObject_Extractor
	{
		public DEObject_ExtractorSilver() : base(DECurrencyType.Currency0)
	{
	}

		public override string objectTypeId
		{
			get { return "extractorSilver"; }
		}

		public static string spreadsheetName
		{
			get { return "Spreadsheets/Structures/ExtractorSilver"; }
		}

		public override bool ProcessMessage(DEObjectData message)
		{
			if (message.GetString("id") == "collect")
			{
				ProcessCollectMessage(DECurrencyType.Currency0);
				return true;
			}

			return base.ProcessMessage(message);
		}
		
	protected override void PlayCollectSound()
	{
		AudioManager.Play("ui_collect_silver");
	}
}
