/// <summary>
/// The shields on sale, by id.
/// </summary>
public static class DEProtectionTypes {
	/// <summary>
	/// Each entry's id equals its index, so GetById can index the array directly.
	/// </summary>
	static DEProtectionType[] types = new DEProtectionType[] {
		new DEProtectionType( 0, "protection_1_day", 100, 1, 5 ),
		new DEProtectionType( 1, "protection_2_days", 150, 2, 10 ),
		new DEProtectionType( 2, "protection_1_week", 250, 7, 35 )
	};

	public static int count {
		get {
			return types.Length;
		}
	}

	public static DEProtectionType Get( int index ) {
		return types[ index ];
	}

	public static DEProtectionType GetById( int id ) {
		// An out-of-range id gives null, whereas Get throws on a bad index.
		return id >= 0 && id < types.Length ? types[ id ] : null;
	}
}
