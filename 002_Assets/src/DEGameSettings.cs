using System;

// Game settings the server sends with "timecheck" (BinaryFormatter bytes); kept in DE.settings.
[Serializable]
public class DEGameSettings
{
    public bool enableIndividualRaids;
}
