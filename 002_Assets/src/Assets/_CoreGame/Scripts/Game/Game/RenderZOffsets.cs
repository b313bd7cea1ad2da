using System.Collections.Generic;
using UnityEngine;

// The z of the named UI layers (a control's zOffsetId); a lower z is drawn in front. Pop-up windows sit at -80 and
// pop-up menus at -85, so confirmation pop-ups go in front of both.
public static class RenderZOffsets
{
	private static Dictionary<string, float> zOffsets = new Dictionary<string, float>()
	{
		{ "CONFIRM_POP_UPS", -90f },
	};

	public static float ZOffsetFunc(string zOffsetId)
	{
		float z;
		if (zOffsets.TryGetValue(zOffsetId, out z))
		{
			return z;
		}
		Debug.LogError("Unknown zOffsetId " + zOffsetId);
		return 0f;
	}
}
