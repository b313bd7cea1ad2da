using System;

/// <summary>
/// The player's result on one single player level, kept in DEGameStats.
/// </summary>
[Serializable]
[ProtoBuf.ProtoContract(ImplicitFields = ProtoBuf.ImplicitFields.AllPublic)]
public class DESinglePlayerLevelInfo {
	public bool completed;
	public int stars;
}
