using UnityEngine;
using System;
using System.Linq;

namespace Priralin
{
	public class UIControl_Grid : UIControl_Container
	{

		private void ComputeGridCellSizes(float[] rowHeights, float[] columnWidths)
		{
			int numItems = children.Count;

			// Now we know the exact rows/columns, we need to set up our cell sizes. We get the max dimensions for
			// EVERY cell in the grid no matter what, and assign it the same width/height. This *will* be less than optimal,
			// but it makes the most sense.
			
			int curX = 0;
			int curY = 0;
			for(int i = 0; i < rowHeights.Length; i++) rowHeights[i] = 0;
			for(int i = 0; i < columnWidths.Length; i++) columnWidths[i] = 0;
			
			for(int i = 0; i < numItems; i++)
			{
				UIControl child = children[i];
				columnWidths[curX] = Mathf.Max(columnWidths[curX], child.width);
				rowHeights[curY] = Mathf.Max(rowHeights[curY], child.height);
				curX++;
				if(curX >= columnWidths.Length) 
				{
					curX = 0;
					curY++;
				}
			}
		}
		
		private float GetSpacing()
		{
			float loadedValue = 0f;
			if(info.spacing != null && parent != null)
			{
				var rect = this.parent.dimensions;
				ReadEncodedDimension(info.spacing, rect, false, ref loadedValue);
			}
			return loadedValue;
		}
		
		public override void Pack ()
		{
			foreach(UIControl gridElement in children)
			{
				gridElement.Pack();
			}
			int numItems = children.Count;

			int localRows    = Mathf.Max(info.rows   , 0); // could still be 0
			int localColumns = Mathf.Max(info.columns, 0); // could still be 0
			
			// If both columns AND rows equal zero, simply make a square shape that is sqrt(children.Count)^2
			// Otherwise fix the remaining zeroes to evenly follow the number of children under this grid
			if(localRows == 0 && localColumns == 0)
			{
				localRows = (int)Mathf.Ceil(Mathf.Sqrt(numItems));
				localColumns = localRows;
			}
			else if(localRows == 0)
			{
				localRows = (int)Mathf.Ceil((float)numItems / (float)localColumns);
			}
			else if(localColumns == 0)
			{
				localColumns = (int)Mathf.Ceil((float)numItems / (float)localRows);
			}
			else if(localRows * localColumns < numItems)
			{
				localRows = (int)Mathf.Ceil((float)numItems / (float)localColumns);
			}
			
			float[] rowHeights = new float[localRows];
			float[] columnWidths = new float[localColumns];
			
			ComputeGridCellSizes(rowHeights, columnWidths);

			// Now we proceed with aligning the children inside the cell
			AlignControls(rowHeights, columnWidths);
			FitChildren();
			
			base.Pack();
			if(info.keepWithinView)
				KeepWithinView();
		}
		
		private void AlignControls(float[] rowHeights, float[] columnWidths)
		{
			// Equal height + width for all children.
			
			float spacing = GetSpacing();
			
			
			Vector2 origin;
			origin.x = 0;
			origin.y = 0;
			int c = 0;
			int r = 0;
			Rect saved = dimensions;
			for(int i = 0; i < children.Count; i++)
			{
				var child = children[i];
				this.width = columnWidths[c];
				this.height = rowHeights[r];
				child.SetPositionFromInfo(child.info);
				child.position = child.position + new Vector2(origin.x, origin.y);
				origin.x += columnWidths[c] + spacing;
				c++;
				if(c >= columnWidths.Length)
				{
					origin.x = 0;
					origin.y += rowHeights[r] + spacing;
					r++;
					c = 0;
				}
			}
			
			// Restore this grid's dimensions
			this.dimensions = saved;
		}
		
	} // class UIControl_Grid
	
} // namespace
