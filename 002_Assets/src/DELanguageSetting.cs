/*
 * Keeps the game language as an index into DESupportedLanguages under a single PlayerPrefs key.
 * InitDefaultLanguage seeds it from the device language only when nothing is stored, the two
 * getters read it with a fallback to index 0, and CycleLanguages steps it with wrap-around.
 */
using UnityEngine;

public static class DELanguageSetting
{
	private const string prefsKey = "game_current_language";

	/// <summary>
	/// Only ids that DESupportedLanguages resolves are stored. An unknown id logs an error and
	/// leaves the key absent, so InitDefaultLanguage tries again on its next call.
	/// </summary>
	private static void SetLanguageById( string niceNameId )
	{
		int index;
		
		index = DESupportedLanguages.GetLanguageIndex( niceNameId );
		if ( index != -1 )
		{
			UnityEngine.PlayerPrefs.SetInt( prefsKey, index );
			DEDebug.Log( "Game language set to " + niceNameId );
		}
		else
		{
			DEDebug.LogError( "Invalid language niceNameId" );
		}
	}

	public static void InitDefaultLanguage()
	{
		if ( !PlayerPrefs.HasKey( prefsKey ) )
		{
			switch ( Application.systemLanguage )
			{
				case SystemLanguage.Portuguese:
					SetLanguageById( "language_portuguese" );
					break;
				case SystemLanguage.Spanish:
					SetLanguageById( "language_spanish" );
					break;
				case SystemLanguage.German:
					SetLanguageById( "language_german" );
					break;
				case SystemLanguage.French:
					SetLanguageById( "language_french" );
					break;
				default:
					SetLanguageById( "language_english" );
					break;
			}
		}
	}

	public static string CurrentLanguageNiceName()
	{
		int index;

		index = PlayerPrefs.GetInt( prefsKey, 0 );

		// A missing key reads as 0. An index at or past count, such as 5 with five languages, logs
		// an error and falls back to index 0.
		if ( index < DESupportedLanguages.count )
		{
			return Priralin.UIText.Get( DESupportedLanguages.GetByIndex( index ).niceNameId );
		}

		DEDebug.LogError( "Invalid language index." );
		return Priralin.UIText.Get( DESupportedLanguages.GetByIndex( 0 ).niceNameId );

	}

	public static string CurrentLanguageId()
	{
		int index;

		index = PlayerPrefs.GetInt( prefsKey, 0 );

		if ( index < DESupportedLanguages.count )
		{
			return DESupportedLanguages.GetByIndex( index ).languageId;
		}

		DEDebug.LogError( "Invalid language index." );
		return DESupportedLanguages.GetByIndex( 0 ).languageId;
	}

	public static void CycleLanguages()
	{
		int index;
		
		index = PlayerPrefs.GetInt( prefsKey, 0 );

		// Wraps past the last language: with five languages, index 4 becomes 0.
		index = ( index + 1 ) % DESupportedLanguages.count;

		UnityEngine.PlayerPrefs.SetInt( prefsKey, index );
	}
}
