/*
 * Control that shows a prefab loaded from info.resourcePath while its branch is visible, parents
 * it under the best parent game object, and destroys it when the branch is hidden or the control
 * is removed.
 */
namespace Priralin
{
	using UnityEngine;
	
	public class UIControl_Prefab : UIControl
	{
		public GameObject prefabInstance = null; // doubles as loaded flag
		
		public UIControl_Prefab(){}

		public override void OnRemove ()
		{
			base.OnRemove ();
			GameObject.Destroy(prefabInstance);
		}
		
		private void UpdateTransform()
		{
			
			if(prefabInstance != null)
			{
				Rect dims = dimensions;
				Vector2 v = ComputeGameObjectPosition();
				
				// Centers the instance in the control: for example, position (10,20) and size
				// 100x40 give (60,40).
				prefabInstance.transform.localPosition = new Vector3(v.x + dims.width / 2, v.y + dims.height / 2,CalcZOffset());
				prefabInstance.transform.localScale = new Vector3(1,1,1);
				prefabInstance.transform.rotation = Quaternion.identity;
			}
		}
		
		public override void Update ()
		{
			base.Update ();
			bool visible = BranchVisible();
			
			// A null prefabInstance is the not-loaded state, so loading happens only when none
			// exists.
			if(visible && prefabInstance == null && info.resourcePath != null)
			{
				UnityEngine.Object o = Resources.Load(info.resourcePath);
				prefabInstance = UnityEngine.Object.Instantiate(o) as GameObject;
				GameObject bestParent = FindBestParentGameObject();
				if(bestParent != null)
					prefabInstance.transform.parent = bestParent.transform;
			}
			else if(!visible && prefabInstance != null)
			{
				UnityEngine.GameObject.Destroy(prefabInstance);
			}
			
			UpdateTransform();
		}
	}
} // namespace
