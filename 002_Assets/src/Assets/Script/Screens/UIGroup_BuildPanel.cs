/*
 * Shows a build/cancel panel while Input_StructureMovement is moving at least one structure and
 * buildSelectedStructure is set. Show takes the first moving structure and loads the
 * structureOptionsPanel template. It then labels the panel with the structure's nice name and adds
 * build and cancel buttons to its grid. Hide strips the click handlers and fades the panel out,
 * while Shutdown removes it at once. The two button factories are static, so they can be called
 * without a panel.
 */
using UnityEngine;
using Priralin;

//Allows the user to build a structure

public class UIGroup_BuildPanel : UIGroup
{
	//======================================
	// Variables
	//======================================
	UIControl_Container				currentPanel;

	//======================================
	// Setup
	//======================================
	public				UIGroup_BuildPanel			()
	{
	}
	
	public	override	void			Shutdown			()
	{
		if(currentPanel != null)
		{
			currentPanel.RemoveFromTree();
			currentPanel = null;
		}
	}
	
	//======================================
	// State
	//======================================
	public		override	bool			IsVisible		()
	{
		return currentPanel != null;
	}
	
	public		override	bool			ShouldBeVisible	()
	{
		return Input_StructureMovement.GetMovingStructures().Count > 0 && Input_StructureMovement.buildSelectedStructure;
	}
	
	public		override	void			Show			()
	{
		if(currentPanel != null)
		{
			DEDebug.LogError("Already showing()?");
			return;
		}
		
		// Only the first moving structure is used for the label and the buttons.
		DEObject_Structure structure = Input_StructureMovement.GetMovingStructures().Count > 0 ? Input_StructureMovement.GetMovingStructures()[0] : null;
		
		if(structure == null)
		{
			DEDebug.LogError("Invalid structure");
			return;
		}
		
		//Load in panel
		currentPanel = UISystem.CreateControl<UIControl_Container>("structureOptionsPanel");
		
		// The grid is the panel itself if the panel is a grid; otherwise it is the first grid
		// found inside it.
		UIControl_Grid grid = currentPanel as UIControl_Grid;
		
		if(grid == null)
		{
			grid = currentPanel.FindControl<UIControl_Grid>(true);
		}
		
		UIControl_Label nameLabel = currentPanel.FindControl<UIControl_Label>("structureName", true);
		if(nameLabel != null)
		{
			// The label falls back to objectTypeId when niceName is null.
			string name = structure.spreadsheet.niceName != null ? structure.spreadsheet.niceName : structure.objectTypeId;
			nameLabel.text = name;
		}
		
		AddToGrid(grid, CreateBuildButton(structure));
		AddToGrid(grid, CreateCancelButton(structure));
		
		Game.uiDrawCall.Add(currentPanel);
	}
		
	public		override	void			Hide			()
	{
		if(currentPanel != null)
		{
			// The click handlers are removed before the fade starts, so the fading panel cannot
			// still trigger a build or cancel.
			currentPanel.RemoveHandlersOfTypeRecursively<UIButtonClickHandler>();
			currentPanel.AddHandler(new UIHandler_FadeOutSubtreeAndDie());
			currentPanel = null;
		}
	}

	//======================================
	// Helpers
	//======================================
	
	static void AddToGrid(UIControl_Grid grid, UIControl control)
	{
		if(control == null)
		{
			return;
		}
	
		// Padding is inserted only between items, so build and cancel end up as build,
		// smallPadding, cancel.
		if(grid.ChildCount() > 0)
		{
			grid.Add(UISystem.CreateControl("smallPadding"));
		}
		
		grid.Add(control);
	}
	
	// Structure Options

	public static UIControl			CreateBuildButton		(DEObject_Structure structure)
	{
		if(structure == null)
			return null;

		// Creating the build button also sets the structure's level to 1.
		structure.level = 1;
		
		UIButtonClickHandler_Delegate.OnClickHandlerDelegate clickFunc = delegate() {
			Input_StructureMovement.CommitBuild(true);
		};
		
		UIButtonClickHandler_Delegate buttonClick = new UIButtonClickHandler_Delegate(clickFunc);
		
		return CreateImageButton(ButtonType.Small, UIText.Get("build"), string.Empty, "icon_build", null, buttonClick, Color.white, false);
	}
	
	public static UIControl			CreateCancelButton		(DEObject_Structure structure)
	{
		if(structure == null)
			return null;

		UIButtonClickHandler_Delegate.OnClickHandlerDelegate clickFunc = delegate() {
			Input_StructureMovement.CancelBuild();
		};
		
		UIButtonClickHandler_Delegate buttonClick = new UIButtonClickHandler_Delegate(clickFunc);

		UIControl cancelButton = CreateImageButton(ButtonType.Small, "Cancel", string.Empty, "icon_close", null, buttonClick, Color.white, false);
		// The cancel button is tagged with the metadata ui_button_cancel.
		cancelButton.info.metadata = "ui_button_cancel";

		return cancelButton;
	}
}
