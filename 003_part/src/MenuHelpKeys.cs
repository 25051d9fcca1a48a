/*
 * Shows an on-screen helper for the movement keys and mouse buttons as a transparent grid frame of
 * items, each lifting slightly while its bound input is held. Open builds the frame and every item
 * into the static keyItems map and stores each item's rest height in keyItemsYOff. It finishes by
 * calling OnScreenResize, which pins the arrow and mouse items to the right and bottom of the grid
 * and needs all of them to exist already. Update then animates items every frame from those rest
 * heights. A double click on any item closes the frame, while Toggle, OpenNoob and the prevClose
 * timestamp decide when Open runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class MenuHelpKeys : MonoBehaviour
{
	/// <summary>
	/// Frame currently shown, or the last one created. Open replaces it, and Toggle and OpenNoob
	/// test it to decide whether a helper is up.
	/// </summary>
	public static UIMenuFrame menuFrameKeys;
	/// <summary>
	/// Component added by the latest Open, which uses it to run OnScreenResize once every item
	/// exists.
	/// </summary>
	public static MenuHelpKeys thisScript;
	/// <summary>
	/// MasterTime.localTime of the last close, written by OnDestroy and by Open when it replaces a
	/// frame. It stays 0 until the first close, which lets OpenNoob open at once.
	/// </summary>
	public static double prevClose = 0;
	/// <summary>
	/// Items keyed by action name, the same string Update passes to cInput.GetKey. The map is
	/// static and never cleared, so each Open overwrites every entry with an item from the new
	/// frame.
	/// </summary>
	public static Dictionary<string, UIMenuItem> keyItems = new Dictionary<string, UIMenuItem>();
	/// <summary>
	/// Rest gridY of each item under the same key. Update lifts an item at most 0.11 above this and
	/// brings it back down to it.
	/// </summary>
	public static Dictionary<string, float> keyItemsYOff = new Dictionary<string, float>();

	void Start()
	{
	}
	
	void Update()
	{
		// Lift of 0.11 grid cells, rising at 4.2 cells per second and falling at 2.8. At 60 fps
		// (deltaTime about 0.0167) an item climbs 0.07 per frame and is clamped at the top on the
		// second frame, then drops about 0.047 per frame and settles on the third.
		float _moveOffset = 0.11f;
		float _moveSpeed = 4.2f;
		float _moveSpeedDown = 2.8f;

		foreach (KeyValuePair<string, UIMenuItem> _item in MenuHelpKeys.keyItems)
		{
			// An entry is skipped unless MasterSettings.HasKey returns exactly 1 for its name;
			// skipped items never move or change colour.
			if (MasterSettings.HasKey(_item.Key) != 1)
				continue;

			if ( cInput.GetKey(_item.Key) )
			{
				// Moves only while below the lifted height, so once there nothing is refreshed
				// again until the key is released.
				if (_item.Value.gridY < MenuHelpKeys.keyItemsYOff[_item.Key] + _moveOffset)
				{
					_item.Value.gridY = _item.Value.gridY + _moveSpeed * Time.deltaTime;
					// Clamp so a long frame time cannot overshoot the top.
					if (_item.Value.gridY > MenuHelpKeys.keyItemsYOff[_item.Key] + _moveOffset)
						_item.Value.gridY = MenuHelpKeys.keyItemsYOff[_item.Key] + _moveOffset;
					_item.Value.RefreshPosition();
					// Pressed look uses bgColors[1] and is reapplied on every moving frame.
					_item.Value.SetBgColor( _item.Value.bgColors[1] );
				}
			}
			else
			{
				// A released item sinks back to its rest height and takes bgColors[0], which Open
				// makes fully transparent.
				if (_item.Value.gridY > MenuHelpKeys.keyItemsYOff[_item.Key])
				{
					_item.Value.gridY = _item.Value.gridY - _moveSpeedDown * Time.deltaTime;
					if (_item.Value.gridY < MenuHelpKeys.keyItemsYOff[_item.Key])
						_item.Value.gridY = MenuHelpKeys.keyItemsYOff[_item.Key];
					_item.Value.RefreshPosition();
					_item.Value.SetBgColor( _item.Value.bgColors[0] );
				}
			}
		}
	}

	/// <summary>
	/// Recording the time here makes OpenNoob's 55 s wait count from whenever this component goes
	/// away.
	/// </summary>
	void OnDestroy()
	{ 
		MenuHelpKeys.prevClose = MasterTime.localTime;
	}
	
	/// <summary>
	/// Recomputes how many cells fit the UI and pins the arrow and mouse items to the right and
	/// bottom of that grid. Every name used here must already be in keyItems, or the indexer throws
	/// KeyNotFoundException. Forward, Backpedal and the strafe items keep the positions Open gave
	/// them.
	/// </summary>
	public void OnScreenResize()
	{
		// Whole cells only. A UI 1280 wide with gridWidth 40 gives gridSizeX 32, so Right sits at
		// column 27, Left at 25, and Up and Down at 26.
		MenuHelpKeys.menuFrameKeys.gridSizeX = Mathf.Floor( MasterUI.GetUIWidth() / MenuHelpKeys.menuFrameKeys.gridWidth );
		MenuHelpKeys.menuFrameKeys.gridSizeY = Mathf.Floor( MasterUI.GetUIHeight() / MenuHelpKeys.menuFrameKeys.gridHeight );
		// Same formula as Open. With a height of 720, gridSizeY is 18 and offsetY is -40 × 19 =
		// -760.
		MenuHelpKeys.menuFrameKeys.offsetY = -MenuHelpKeys.menuFrameKeys.gridHeight * (MenuHelpKeys.menuFrameKeys.gridSizeY + 1);

		//move to right position
		MenuHelpKeys.keyItems["Right"].gridX = MenuHelpKeys.menuFrameKeys.gridSizeX - 5f;
		// Rest offset and current gridY are set together, so any lift in progress is dropped. With
		// gridSizeY 18, Up sits on row 15 above row 16, which Left, Down and Right share.
		MenuHelpKeys.keyItemsYOff["Right"] = MenuHelpKeys.keyItems["Right"].gridY = MenuHelpKeys.menuFrameKeys.gridSizeY - 2f;
		
		MenuHelpKeys.keyItems["Left"].gridX = MenuHelpKeys.menuFrameKeys.gridSizeX - 7f;
		MenuHelpKeys.keyItemsYOff["Left"] = MenuHelpKeys.keyItems["Left"].gridY = MenuHelpKeys.menuFrameKeys.gridSizeY - 2f;
		
		MenuHelpKeys.keyItems["Up"].gridX = MenuHelpKeys.menuFrameKeys.gridSizeX - 6f;
		MenuHelpKeys.keyItemsYOff["Up"] = MenuHelpKeys.keyItems["Up"].gridY = MenuHelpKeys.menuFrameKeys.gridSizeY - 3f;
		
		MenuHelpKeys.keyItems["Down"].gridX = MenuHelpKeys.menuFrameKeys.gridSizeX - 6f;
		MenuHelpKeys.keyItemsYOff["Down"] = MenuHelpKeys.keyItems["Down"].gridY = MenuHelpKeys.menuFrameKeys.gridSizeY - 2f;

		// Mouse items use fractional columns: the two buttons sit 0.8 apart with the mouse body
		// midway between them, one row below the buttons.
		MenuHelpKeys.keyItems["CursorMove"].gridX = MenuHelpKeys.menuFrameKeys.gridSizeX - 2.8f;
		MenuHelpKeys.keyItemsYOff["CursorMove"] = MenuHelpKeys.keyItems["CursorMove"].gridY = MenuHelpKeys.menuFrameKeys.gridSizeY - 7f;

		MenuHelpKeys.keyItems["CursorAim"].gridX = MenuHelpKeys.menuFrameKeys.gridSizeX - 2.0f;
		MenuHelpKeys.keyItemsYOff["CursorAim"] = MenuHelpKeys.keyItems["CursorAim"].gridY = MenuHelpKeys.menuFrameKeys.gridSizeY - 7f;

		MenuHelpKeys.keyItems["Mousebot"].gridX = MenuHelpKeys.menuFrameKeys.gridSizeX - 2.4f;
		MenuHelpKeys.keyItemsYOff["Mousebot"] = MenuHelpKeys.keyItems["Mousebot"].gridY = MenuHelpKeys.menuFrameKeys.gridSizeY - 6f;
	
		// Called after all positions are assigned so a single refresh covers every item.
		MenuHelpKeys.menuFrameKeys.Refresh(true);
	}

	/// <summary>
	/// Closes any frame already up, recording that close in prevClose, then builds and returns a
	/// new helper frame.
	/// </summary>
	public static UIMenuFrame Open()
	{
		if (MenuHelpKeys.menuFrameKeys != null)
		{
			MenuHelpKeys.prevClose = MasterTime.localTime;
			MenuHelpKeys.menuFrameKeys.Close();
		}

		UIMenuFrame _frame = UIMenuFrame.CreateFrame("MenuHelpKeys");
		// Stored before the rest of the setup because the gridSizeY line below and OnScreenResize
		// read the frame through this static field.
		MenuHelpKeys.menuFrameKeys = _frame;
		MasterUI.DisableInput();
		// Putting this component on the frame's own object ties Update and OnDestroy to that
		// frame's lifetime.
		MenuHelpKeys.thisScript = _frame.gameObject.AddComponent<MenuHelpKeys>();
		
		// Fully transparent frame background so only the items show.
		_frame.SetBgColor(new Color(0f, 0f, 0f, 0f));
		_frame.gridWidth = 40f;
		_frame.gridHeight = 40f;
		_frame.gridSizeY = Mathf.Floor( MasterUI.GetUIHeight() / MenuHelpKeys.menuFrameKeys.gridHeight );
		_frame.disableInput = 1;
		_frame.alignY = 1f;
		_frame.alignX = 0f;
		_frame.offsetX = _frame.gridWidth * 1;
		// One cell in from the left, and gridSizeY + 1 cells down; OnScreenResize recomputes
		// offsetY the same way.
		_frame.offsetY = -_frame.gridHeight * (_frame.gridSizeY + 1);
		float _cubeHoffset = 1.0f / _frame.gridWidth;
		// Captured by the press handler that every item shares, so two quick clicks on different
		// items also close the frame.
		double _prevClickTime = 0;
		DelegateObject _clickDel = new DelegateObject(delegate(object inc_ob)
		{
			if ( _prevClickTime < MasterTime.localTime - 0.34 ) //close only on a second click shortly after the first
			{
				_prevClickTime = MasterTime.localTime;
				return;
			}
			// Reached only when the previous click came within 0.34 s. With a first click at t =
			// 10.0, a second at 10.2 finds 10.0 not below 9.86 and closes; a second at 10.5 finds
			// 10.0 below 10.16 and instead counts as a new first click. Resetting to 0 means the
			// next click starts over.
			_prevClickTime = 0;

			_frame.Close();
			MasterConsole.Log("Type '/keys' to show key helpers.");
		});
		// Every keycap and mouse-button icon shares this -78 degree tilt about X.
		Quaternion _keycapRot = Trans.QuatEul(-78f, 0f, 0f);

		///forward
		MenuHelpKeys.keyItems["Forward"] = _frame.CreateMenuItem();
		// Forward rests on row 0 at column 1.75. Backpedal and the strafe items rest on row 1 at
		// columns 2, 1 and 3.
		MenuHelpKeys.keyItems["Forward"].gridX = 1.75f;
		MenuHelpKeys.keyItemsYOff["Forward"] = 0.0f;
		keyItems["Forward"].textAnchor = TextAnchor.MiddleLeft;
		// Label comes from cInput.GetText for the same action name used as the map key.
		MenuHelpKeys.keyItems["Forward"].SetText( cInput.GetText("Forward") );
		MenuHelpKeys.keyItems["Forward"].gameObject.AddComponent<UITooltipHover>().text = "Forward";
		// Every press goes to the shared double-click handler, so a single press only arms it.
		MenuHelpKeys.keyItems["Forward"].callbackPress = delegate(object inc_str)
		{
			_clickDel.Invoke(inc_str);
		};
		// Leaving this item's area makes it the frame's selected item.
		MenuHelpKeys.keyItems["Forward"].callbackPointerExit = delegate(object inc_ob)
		{
			_frame.SetSelectedItem(MenuHelpKeys.keyItems["Forward"]);
		};
		// Runs exactly once; the loop only scopes _cube.
		for (int iBack = 0;  iBack < 1;  ++iBack)
		{
			GameObject _cube = MasterUI.GetIcon("keycap");
			MenuHelpKeys.keyItems["Forward"].AddContent(_cube);
			// Keycap sits 2 units from the item's center on Z and slightly low, with the arrow 0.8
			// to the right. Every arrow-key item repeats this layout and changes only the arrow
			// icon and rotation.
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Forward"].GetLocalCenter() + new Vector3(0f, -0.2f, 2f);
			_cube.transform.localScale = new Vector3(1.62f, 1.62f, 1.62f);
			_cube.transform.localRotation = _keycapRot;
			_cube = MasterUI.GetIcon("arrow");
			MenuHelpKeys.keyItems["Forward"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Forward"].GetLocalCenter() + new Vector3(0.8f, 0f, 0f);
			_cube.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			// Forward and Up share this -90 degree arrow turn about X, and Backpedal and Down
			// share +90.
			_cube.transform.localRotation = Trans.QuatEul(-90f, 0f, 0f);
		}

		///backpedal
		MenuHelpKeys.keyItems["Backpedal"] = _frame.CreateMenuItem();
		MenuHelpKeys.keyItems["Backpedal"].gridX = 2.0f;
		MenuHelpKeys.keyItemsYOff["Backpedal"] = 1.0f;
		// Unlike Forward, the rest height is also copied into gridY at creation.
		MenuHelpKeys.keyItems["Backpedal"].gridY = MenuHelpKeys.keyItemsYOff["Backpedal"];
		keyItems["Backpedal"].textAnchor = TextAnchor.MiddleLeft;
		MenuHelpKeys.keyItems["Backpedal"].SetText( cInput.GetText("Backpedal") );
		MenuHelpKeys.keyItems["Backpedal"].gameObject.AddComponent<UITooltipHover>().text = "Backpedal";
		MenuHelpKeys.keyItems["Backpedal"].callbackPress = delegate(object inc_str)
		{
			_clickDel.Invoke(inc_str);
		};
		MenuHelpKeys.keyItems["Backpedal"].callbackPointerExit = delegate(object inc_ob)
		{
			_frame.SetSelectedItem(MenuHelpKeys.keyItems["Backpedal"]);
		};
		for (int iBack = 0;  iBack < 1;  ++iBack)
		{
			GameObject _cube = MasterUI.GetIcon("keycap");
			MenuHelpKeys.keyItems["Backpedal"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Backpedal"].GetLocalCenter() + new Vector3(0f, -0.2f, 2f);
			_cube.transform.localScale = new Vector3(1.62f, 1.62f, 1.62f);
			_cube.transform.localRotation = _keycapRot;
			_cube = MasterUI.GetIcon("arrow");
			MenuHelpKeys.keyItems["Backpedal"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Backpedal"].GetLocalCenter() + new Vector3(0.8f, 0f, 0f);
			_cube.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			_cube.transform.localRotation = Trans.QuatEul(90f, 0f, 0f);
		}

		///StrafeL
		MenuHelpKeys.keyItems["StrafeL"] = _frame.CreateMenuItem();
		MenuHelpKeys.keyItems["StrafeL"].gridX = 1.0f;
		MenuHelpKeys.keyItemsYOff["StrafeL"] = 1.0f;
		MenuHelpKeys.keyItems["StrafeL"].gridY = MenuHelpKeys.keyItemsYOff["StrafeL"];
		keyItems["StrafeL"].textAnchor = TextAnchor.MiddleLeft;
		MenuHelpKeys.keyItems["StrafeL"].SetText( cInput.GetText("StrafeL") );
		MenuHelpKeys.keyItems["StrafeL"].gameObject.AddComponent<UITooltipHover>().text = "Strafe Left";
		MenuHelpKeys.keyItems["StrafeL"].callbackPress = delegate(object inc_str)
		{
			_clickDel.Invoke(inc_str);
		};
		MenuHelpKeys.keyItems["StrafeL"].callbackPointerExit = delegate(object inc_ob)
		{
			_frame.SetSelectedItem(MenuHelpKeys.keyItems["StrafeL"]);
		};
		for (int iBack = 0;  iBack < 1;  ++iBack)
		{
			GameObject _cube = MasterUI.GetIcon("keycap");
			MenuHelpKeys.keyItems["StrafeL"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["StrafeL"].GetLocalCenter() + new Vector3(0f, -0.2f, 2f);
			_cube.transform.localScale = new Vector3(1.62f, 1.62f, 1.62f);
			_cube.transform.localRotation = _keycapRot;
			_cube = MasterUI.GetIcon("arrow");
			MenuHelpKeys.keyItems["StrafeL"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["StrafeL"].GetLocalCenter() + new Vector3(0.8f, 0f, 0f);
			_cube.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			_cube.transform.localRotation = Trans.QuatEul(0f, -90f, 90f);
		}

		///StrafeR
		MenuHelpKeys.keyItems["StrafeR"] = _frame.CreateMenuItem();
		MenuHelpKeys.keyItems["StrafeR"].gridX = 3.0f;
		MenuHelpKeys.keyItemsYOff["StrafeR"] = 1.0f;
		MenuHelpKeys.keyItems["StrafeR"].gridY = MenuHelpKeys.keyItemsYOff["StrafeR"];
		keyItems["StrafeR"].textAnchor = TextAnchor.MiddleLeft;
		MenuHelpKeys.keyItems["StrafeR"].SetText( cInput.GetText("StrafeR") );
		MenuHelpKeys.keyItems["StrafeR"].gameObject.AddComponent<UITooltipHover>().text = "Strafe Right";
		MenuHelpKeys.keyItems["StrafeR"].callbackPress = delegate(object inc_str)
		{
			_clickDel.Invoke(inc_str);
		};
		MenuHelpKeys.keyItems["StrafeR"].callbackPointerExit = delegate(object inc_ob)
		{
			_frame.SetSelectedItem(MenuHelpKeys.keyItems["StrafeR"]);
		};
		for (int iBack = 0;  iBack < 1;  ++iBack)
		{
			GameObject _cube = MasterUI.GetIcon("keycap");
			MenuHelpKeys.keyItems["StrafeR"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["StrafeR"].GetLocalCenter() + new Vector3(0f, -0.2f, 2f);
			_cube.transform.localScale = new Vector3(1.62f, 1.62f, 1.62f);
			_cube.transform.localRotation = _keycapRot;
			_cube = MasterUI.GetIcon("arrow");
			MenuHelpKeys.keyItems["StrafeR"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["StrafeR"].GetLocalCenter() + new Vector3(0.8f, 0f, 0f);
			_cube.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			_cube.transform.localRotation = Trans.QuatEul(0f, 90f, 90f);
		}
		


		///Key Up
		MenuHelpKeys.keyItems["Up"] = _frame.CreateMenuItem();
		// Arrow-key items get no text or grid position here; OnScreenResize places them and sets
		// their rest heights.
		keyItems["Up"].textAnchor = TextAnchor.MiddleLeft;
		MenuHelpKeys.keyItems["Up"].gameObject.AddComponent<UITooltipHover>().text = "Forward";
		MenuHelpKeys.keyItems["Up"].callbackPress = delegate(object inc_str)
		{
			_clickDel.Invoke(inc_str);
		};
		MenuHelpKeys.keyItems["Up"].callbackPointerExit = delegate(object inc_ob)
		{
			_frame.SetSelectedItem(MenuHelpKeys.keyItems["Up"]);
		};
		for (int iBack = 0;  iBack < 1;  ++iBack)
		{
			GameObject _cube = MasterUI.GetIcon("keycap");
			MenuHelpKeys.keyItems["Up"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Up"].GetLocalCenter() + new Vector3(0f, -0.2f, 2f);
			_cube.transform.localScale = new Vector3(1.62f, 1.62f, 1.62f);
			_cube.transform.localRotation = _keycapRot;
			_cube = MasterUI.GetIcon("arrow");
			MenuHelpKeys.keyItems["Up"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Up"].GetLocalCenter() + new Vector3(0.8f, 0f, 0f);
			_cube.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			_cube.transform.localRotation = Trans.QuatEul(-90f, 0f, 0f);
		}

		///Key Down
		MenuHelpKeys.keyItems["Down"] = _frame.CreateMenuItem();
		keyItems["Down"].textAnchor = TextAnchor.MiddleLeft;
		MenuHelpKeys.keyItems["Down"].gameObject.AddComponent<UITooltipHover>().text = "Back";
		MenuHelpKeys.keyItems["Down"].callbackPress = delegate(object inc_str)
		{
			_clickDel.Invoke(inc_str);
		};
		MenuHelpKeys.keyItems["Down"].callbackPointerExit = delegate(object inc_ob)
		{
			_frame.SetSelectedItem(MenuHelpKeys.keyItems["Down"]);
		};
		for (int iBack = 0;  iBack < 1;  ++iBack)
		{
			GameObject _cube = MasterUI.GetIcon("keycap");
			MenuHelpKeys.keyItems["Down"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Down"].GetLocalCenter() + new Vector3(0f, -0.2f, 2f);
			_cube.transform.localScale = new Vector3(1.62f, 1.62f, 1.62f);
			_cube.transform.localRotation = _keycapRot;
			_cube = MasterUI.GetIcon("arrow");
			MenuHelpKeys.keyItems["Down"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Down"].GetLocalCenter() + new Vector3(0.8f, 0f, 0f);
			_cube.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			_cube.transform.localRotation = Trans.QuatEul(90f, 0f, 0f);
		}
		
		///Key Left
		MenuHelpKeys.keyItems["Left"] = _frame.CreateMenuItem();
		keyItems["Left"].textAnchor = TextAnchor.MiddleLeft;
		MenuHelpKeys.keyItems["Left"].gameObject.AddComponent<UITooltipHover>().text = "Rotate Left";
		MenuHelpKeys.keyItems["Left"].callbackPress = delegate(object inc_str)
		{
			_clickDel.Invoke(inc_str);
		};
		MenuHelpKeys.keyItems["Left"].callbackPointerExit = delegate(object inc_ob)
		{
			_frame.SetSelectedItem(MenuHelpKeys.keyItems["Left"]);
		};
		for (int iBack = 0;  iBack < 1;  ++iBack)
		{
			GameObject _cube = MasterUI.GetIcon("keycap");
			MenuHelpKeys.keyItems["Left"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Left"].GetLocalCenter() + new Vector3(0f, -0.2f, 2f);
			_cube.transform.localScale = new Vector3(1.62f, 1.62f, 1.62f);
			_cube.transform.localRotation = _keycapRot;
			// Left and Right use the rotation arrow icon instead of the straight arrow.
			_cube = MasterUI.GetIcon("arrowrot");
			MenuHelpKeys.keyItems["Left"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Left"].GetLocalCenter() + new Vector3(0.8f, 0f, 0f);
			_cube.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			_cube.transform.localRotation = Trans.QuatEul(0f, -90f, -90f);
		}
		
		///Key Right
		MenuHelpKeys.keyItems["Right"] = _frame.CreateMenuItem();
		keyItems["Right"].textAnchor = TextAnchor.MiddleLeft;
		MenuHelpKeys.keyItems["Right"].gameObject.AddComponent<UITooltipHover>().text = "Rotate Right";
		MenuHelpKeys.keyItems["Right"].callbackPress = delegate(object inc_str)
		{
			_clickDel.Invoke(inc_str);
		};
		MenuHelpKeys.keyItems["Right"].callbackPointerExit = delegate(object inc_ob)
		{
			_frame.SetSelectedItem(MenuHelpKeys.keyItems["Right"]);
		};
		for (int iBack = 0;  iBack < 1;  ++iBack)
		{
			GameObject _cube = MasterUI.GetIcon("keycap");
			MenuHelpKeys.keyItems["Right"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Right"].GetLocalCenter() + new Vector3(0f, -0.2f, 2f);
			_cube.transform.localScale = new Vector3(1.62f, 1.62f, 1.62f);
			_cube.transform.localRotation = _keycapRot;
			_cube = MasterUI.GetIcon("arrowrot");
			MenuHelpKeys.keyItems["Right"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Right"].GetLocalCenter() + new Vector3(0.8f, 0f, 0f);
			_cube.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);
			_cube.transform.localRotation = Trans.QuatEul(0f, 90f, -90f);
		}


		///CursorMove
		MenuHelpKeys.keyItems["CursorMove"] = _frame.CreateMenuItem();
		// Mouse items are 1.24 cells tall and replace bgColors[1] with a translucent grey as their
		// pressed colour; bgColors[0] is overwritten later for every item.
		MenuHelpKeys.keyItems["CursorMove"].gridHeight = 1.24f;
		MenuHelpKeys.keyItems["CursorMove"].bgColors[1] = new Color(0.3f,0.3f,0.3f, 0.3f);
		MenuHelpKeys.keyItems["CursorMove"].textAnchor = TextAnchor.MiddleLeft;
		MenuHelpKeys.keyItems["CursorMove"].gameObject.AddComponent<UITooltipHover>().text = "Left: Move to Cursor";
		MenuHelpKeys.keyItems["CursorMove"].callbackPress = delegate(object inc_str)
		{
			_clickDel.Invoke(inc_str);
		};
		MenuHelpKeys.keyItems["CursorMove"].callbackPointerExit = delegate(object inc_ob)
		{
			_frame.SetSelectedItem(MenuHelpKeys.keyItems["CursorMove"]);
		};
		for (int iBack = 0;  iBack < 1;  ++iBack)
		{
			GameObject _cube = MasterUI.GetIcon("mousebutl");
			MenuHelpKeys.keyItems["CursorMove"].AddContent(_cube);
			// Button icon sits up and to the right of the cursor icon; CursorAim mirrors it to the
			// left.
			_cube.transform.localPosition = MenuHelpKeys.keyItems["CursorMove"].GetLocalCenter() + new Vector3(1.55f, 1.33f, 0f);
			_cube.transform.localScale = new Vector3(1.74f, 1.74f, 1.74f);
			_cube.transform.localRotation = _keycapRot;
			_cube = MasterUI.GetIcon("cursor_move");
			MenuHelpKeys.keyItems["CursorMove"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["CursorMove"].GetLocalCenter() + new Vector3(0f, 0f, 0f);
			_cube.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			_cube.transform.localRotation = Trans.QuatEul(90f, 0f, 0f);
			foreach (TransTween _tween in _cube.GetComponentsInChildren<TransTween>())
			{
				// Quadruples every tween's duration in the cursor icon, so it animates at a
				// quarter of its speed.
				_tween.tweenDuration *= 4.0f;
			}
		}


		///CursorAim
		MenuHelpKeys.keyItems["CursorAim"] = _frame.CreateMenuItem();
		MenuHelpKeys.keyItems["CursorAim"].gridHeight = 1.24f;
		MenuHelpKeys.keyItems["CursorAim"].bgColors[1] = new Color(0.3f,0.3f,0.3f, 0.3f);
		MenuHelpKeys.keyItems["CursorAim"].textAnchor = TextAnchor.MiddleLeft;
		MenuHelpKeys.keyItems["CursorAim"].gameObject.AddComponent<UITooltipHover>().text = "Right: Aim at Cursor";
		MenuHelpKeys.keyItems["CursorAim"].callbackPress = delegate(object inc_str)
		{
			_clickDel.Invoke(inc_str);
		};
		MenuHelpKeys.keyItems["CursorAim"].callbackPointerExit = delegate(object inc_ob)
		{
			_frame.SetSelectedItem(MenuHelpKeys.keyItems["CursorAim"]);
		};
		for (int iBack = 0;  iBack < 1;  ++iBack)
		{
			GameObject _cube = MasterUI.GetIcon("mousebutr");
			MenuHelpKeys.keyItems["CursorAim"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["CursorAim"].GetLocalCenter() + new Vector3(-1.55f, 1.33f, 0f);
			_cube.transform.localScale = new Vector3(1.74f, 1.74f, 1.74f);
			_cube.transform.localRotation = _keycapRot;
			_cube = MasterUI.GetIcon("cursor_aim");
			MenuHelpKeys.keyItems["CursorAim"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["CursorAim"].GetLocalCenter() + new Vector3(0f, 0f, 0f);
			_cube.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
			_cube.transform.localRotation = Trans.QuatEul(90f, 0f, 0f);
			foreach (TransTween _tween in _cube.GetComponentsInChildren<TransTween>())
			{
				_tween.tweenDuration *= 4.0f;
			}
		}



		///Mousebot
		MenuHelpKeys.keyItems["Mousebot"] = _frame.CreateMenuItem();
		// Mouse body is 1.5 cells tall with no background, tooltip or exit handler, and is drawn
		// at alpha 0.14.
		MenuHelpKeys.keyItems["Mousebot"].gridHeight = 1.50f;
		MenuHelpKeys.keyItems["Mousebot"].createBg = 0;
		MenuHelpKeys.keyItems["Mousebot"].callbackPress = delegate(object inc_str)
		{
			_clickDel.Invoke(inc_str);
		};
		for (int iBack = 0;  iBack < 1;  ++iBack)
		{
			GameObject _cube = MasterUI.GetIcon("mousebot");
			MenuHelpKeys.keyItems["Mousebot"].AddContent(_cube);
			_cube.transform.localPosition = MenuHelpKeys.keyItems["Mousebot"].GetLocalCenter() + new Vector3(0f, -0.5f, 0f);
			_cube.transform.localScale = new Vector3(1.74f, 1.74f, 1.20f);
			_cube.transform.localRotation = _keycapRot;
			SetMaterialColor.SetObjectColorAlpha(_cube, 0.14f);
		}

		// Runs after every item exists. It makes each item's rest background fully transparent and
		// dims its label to alpha 0.4.
		foreach (KeyValuePair<string, UIMenuItem> _item in MenuHelpKeys.keyItems)
		{
			_item.Value.bgColors[0] = new Color(0f, 0f, 0f, 0f);
			_item.Value.SetTextColor( new Color(255f,255f,255f, 0.4f) );
		}

		// Must come last, because it indexes keyItems for the arrow and mouse items and would
		// throw if any were missing.
		MenuHelpKeys.thisScript.OnScreenResize();

		return _frame;
	}

	public static void OpenNoob()
	{
		// Opens on its own only for a connected player with fewer than 6 launches, when no overlay
		// is up, and only once 55 s have passed since the last close; while prevClose is still 0
		// that wait counts as passed.
		if (MasterConnect.isConnected && MasterSettings.launches < 6 && MenuHelpKeys.menuFrameKeys == null && MenuHelpKeys.prevClose < MasterTime.localTime - 55 )
			MenuHelpKeys.Open();
	}

	/// <summary>
	/// Closes the helper and returns -1 if one is up; otherwise opens it and returns 1.
	/// </summary>
	public static int Toggle()
	{
		// The bool cast is Unity's object check, false for null or a destroyed frame, so a stale
		// static reference left after a close still leads to reopening.
		if ( (bool)MenuHelpKeys.menuFrameKeys ) {
			MenuHelpKeys.menuFrameKeys.Close();
			return -1;
		}
		else
		{
			MenuHelpKeys.Open();
			return 1;
		}
	}
}
