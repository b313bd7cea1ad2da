using Priralin;

// A control handler made of two functions: update (return false to remove the handler) and click. Either may be null.
public class UIControlHandler_Delegate : UIControlHandler
{
	public delegate bool UpdateDelegateFunc(UIControl owner);
	public delegate void ClickDelegateFunc(UIControl owner);

	private UpdateDelegateFunc update;
	private ClickDelegateFunc click;

	public UIControlHandler_Delegate(UpdateDelegateFunc update, ClickDelegateFunc click = null)
	{
		this.update = update;
		this.click = click;
	}

	public override bool Update()
	{
		return update == null || update(owner);
	}

	public override void OnClick()
	{
		if (click != null)
		{
			click(owner);
		}
	}
}
