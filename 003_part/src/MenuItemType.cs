/// <summary>
/// Item kind for UIMenuFrame.CreateMenuItem used by the detail menus: an Action item is placed by the caller
/// (AddItemBottom, AddItem or AddToBottom), like UIMenuItem.Type.TEXT.
/// </summary>
public class MenuItemType {
	public const int Action = 0;
}
