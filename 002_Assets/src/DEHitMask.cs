// What an explosion hits. The faction bit names the side the explosion comes from;
// Ground lets it damage structures, Air units raised above the ground (sheltered on a structure).
public static class DEHitMask
{
	public const int Ground = 1;
	public const int FactionDefending = 2;
	public const int FactionAttacking = 4;
	public const int Air = 8;
}
