using Priralin;

/// <summary>
/// Shows the owner's draw call in black and white while its structure is not connected to the network.
/// </summary>
public class RenderObjectHandler_BWWhenDisabled : RenderObjectHandler
{
	private const string bwShaderName = "UITransparentBW (AlphaClip)";

	private string colorShaderName;

	public override void Update()
	{
		UIControl_DrawCall drawCall = owner.GetDrawCall();
		if (drawCall == null || !drawCall.hasGameObject)
		{
			return;
		}

		string shaderName = drawCall.GetGameObject().renderer.sharedMaterial.shader.name;
		if (shaderName != bwShaderName)
		{
			colorShaderName = shaderName;
		}

		DEObject_Structure structure = owner.deObject as DEObject_Structure;
		drawCall.ForceShader(structure.IsConnectedToNetwork() ? colorShaderName : bwShaderName);
	}
}
