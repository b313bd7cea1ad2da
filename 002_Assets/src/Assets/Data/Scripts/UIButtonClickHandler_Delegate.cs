/*
 * Button handler that runs a caller-supplied delegate after the inherited click delay. Each
 * constructor fills one of the two delegate fields, and OnClick_Impl calls whichever is non-null.
 */
using Priralin;

public class UIButtonClickHandler_Delegate : UIButtonClickHandler
{
	public delegate void OnClickHandlerDelegate();
	public delegate void OnClickHandlerDelegateWithParam( UIControl_Button button );
	
	OnClickHandlerDelegate del;
	OnClickHandlerDelegateWithParam delWithParam;
	
	public UIButtonClickHandler_Delegate( OnClickHandlerDelegate d )
	{
		del = d;
	}
	
	public UIButtonClickHandler_Delegate( OnClickHandlerDelegateWithParam d )
	{
		if (d == null)
		{
			UnityEngine.Debug.LogError( "OnClickHandlerDelegateWithParam is null" );
		}
		
		delWithParam = d;
	}
	
	public override void OnClick_Impl()
	{
		if (del != null)
		{
			del();
		}
		
		if (delWithParam != null)
		{
			// Passes the owner as a button; the as-cast yields null when the owner is some other
			// control type.
			delWithParam( owner as UIControl_Button );
		}
	}
}
