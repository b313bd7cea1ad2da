/*
 * Switches every draw call under the owner container to a black-and-white shader while an in-app
 * purchase is busy, and back to the normal shader once it is not.
 */
using Priralin;

public class UIHandler_BlackAndWhiteOnIAP : UIControlHandler
{
	bool isBlackAndWhiteShaderActive = false;
	
	public override bool Update()
	{
		// The flag flips only when every draw call accepts the shader. A failure stops at that
		// draw call, and the swap is retried on the next Update.
		if( GameInAppPurchaseManager.IsBusy() && isBlackAndWhiteShaderActive == false && SetShaderRecursively( "UITransparentBW (AlphaClip)" ) ) {
			isBlackAndWhiteShaderActive = true;
		}
		
		if( GameInAppPurchaseManager.IsBusy() == false && isBlackAndWhiteShaderActive == true && SetShaderRecursively( "UITransparent (AlphaClip)" ) ) {
			isBlackAndWhiteShaderActive = false;
		}
		
		return true;
	}
	
	//------ Helpers
	
	private bool SetShaderRecursively( string shaderName ) {
		if( owner is UIControl_Container ) {
			
			System.Collections.Generic.List<UIControl_DrawCall> drawCalls = ( owner as UIControl_Container ).FindControls<UIControl_DrawCall>();
			
			if( drawCalls != null && drawCalls.Count > 0 ) {
				for( int i=0; i < drawCalls.Count; i++ ) {
					if( !drawCalls[i].ForceShader( shaderName ) ) {
						return false;
					}
				}
				
				return true;
			}
		} else {
			DEDebug.LogError( "owner is not a container" );
		}
		
		return false;
	}
}
