// Stand-in for the Unity engine (UnityEngine): the assembly's friends, the player and the tests, which drive the engine's internal setters.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo( "UnityPlayer" )]
[assembly: InternalsVisibleTo( "Game.Tests" )]
