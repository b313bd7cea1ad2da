namespace Priralin
{
	// Named, nested timing sections, shown in Unity's profiler.
	public static class Profiler
	{
		public static void StartSection(string name)
		{
			UnityEngine.Profiler.BeginSample(name);
		}

		public static void EndSection()
		{
			UnityEngine.Profiler.EndSample();
		}
	}
}
