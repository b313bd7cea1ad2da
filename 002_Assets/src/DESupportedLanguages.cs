// The languages the game is translated into: the text id of each one's name, and its column id in the GameText sheet.
public static class DESupportedLanguages
{
	public class Language
	{
		public readonly string niceNameId;
		public readonly string languageId;

		public Language( string niceNameId, string languageId )
		{
			this.niceNameId = niceNameId;
			this.languageId = languageId;
		}
	}

	private static readonly Language[] languages = {
		new Language( "language_english", "en" ),
		new Language( "language_portuguese", "pt" ),
		new Language( "language_spanish", "es" ),
		new Language( "language_german", "de" ),
		new Language( "language_french", "fr" )
	};

	public static int count
	{
		get { return languages.Length; }
	}

	public static Language GetByIndex( int index )
	{
		return languages[ index ];
	}

	// -1 when the language isn't supported
	public static int GetLanguageIndex( string niceNameId )
	{
		for ( int i = 0; i < languages.Length; i++ )
		{
			if ( languages[ i ].niceNameId == niceNameId )
			{
				return i;
			}
		}
		return -1;
	}
}
