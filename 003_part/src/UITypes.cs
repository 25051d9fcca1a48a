/// <summary>
/// Item kinds for UIMenuFrame.CreateMenuItem: a CONTROL stays where the caller puts it, a MENUBUTTON goes to the
/// frame's bottom row when created.
/// </summary>
public class UITypes {
	public const int CONTROL = 0;
	public const int MENUBUTTON = 1;
}
