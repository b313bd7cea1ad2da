/// <summary>
/// The random numbers of a world. Seeded the same for every world, so a battle replays the same way (xorshift).
/// </summary>
public class DERandom {
	private uint state = 2463534242;

	public uint nextUint {
		get {
			state ^= state << 13;
			state ^= state >> 17;
			state ^= state << 5;
			return state;
		}
	}

	// in [0,1)
	public float next {
		get {
			return ( nextUint >> 8 ) / 16777216f;
		}
	}
}
