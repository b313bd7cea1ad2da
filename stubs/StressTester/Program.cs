// Stand-in for the Unity player of the stand-alone stress tester: the command line, which hands over to the game's StressTester.Main.
// Its settings are the PlayerPrefs StressTester_* in the folder that GAME_DATA_DIR names.
public static class Program
{
    public static void Main( string[] args )
    {
        StressTester.Main( args );
    }
}
