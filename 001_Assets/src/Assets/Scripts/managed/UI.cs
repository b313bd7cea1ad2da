using UnityEngine;

namespace Priralin
{
	// The root of the control tree: it covers the screen, and tells its controls which interaction priority may
	// take input, the highest one that a control of the tree reported in the last frame.
	public class UI : UIControl_Container
	{
		private int _currentInteractionPriority = 0;
		private int highestReportedPriority = 0;

		public int currentInteractionPriority { get { return _currentInteractionPriority; } }

		public UI()
		{
			info = new UIControlInfo();
			dimensions = new Rect( 0, 0, Screen.width, Screen.height );
		}

		public void UpdateCurrentInteractionPriority( int priority )
		{
			if( priority > highestReportedPriority )
			{
				highestReportedPriority = priority;
			}
		}

		public override void Update()
		{
			_currentInteractionPriority = highestReportedPriority;
			highestReportedPriority = 0;

			if( width != Screen.width || height != Screen.height )
			{
				dimensions = new Rect( 0, 0, Screen.width, Screen.height );
				for( int i = 0; i < children.Count; i++ )
				{
					children[i].Realign();
				}
			}

			base.Update();
		}
	}
}
