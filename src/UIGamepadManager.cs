/*
 * Drives gamepad focus and activation for sprite-based UI controls. Each Update, when input is not
 * blocked and a joystick is in use, PollGamepadStick turns axis readings into repeated directional
 * steps. MoveGamepadPointer then asks the active UIGamepadCompass for a neighbour, and
 * HoverFocusTo moves the hover onto it: it sends a MOVE pointer event, tints the outline colour,
 * updates activeControl and activeCompass, scrolls lists and un-hovers the previous control.
 * Submit presses and registered hotkeys become TAP, PRESS or RELEASE events through HandleTap and
 * ReleaseButton. One shared POINTER_INFO is reset before each synthetic event. infoDict remembers
 * the last hovered button of each scroll list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIGamepadManager : MonoBehaviour
{
	/// <summary>
	/// Cached singleton; filled lazily by instance or Exists.
	/// </summary>
	private static UIGamepadManager s_Instance = null;
	/// <summary>
	/// Looks the manager up with FindObjectOfType on first use and caches it. When none is found it
	/// returns null, and it logs an error only in the editor.
	/// </summary>
	public static UIGamepadManager instance
	{
		get
		{
			if(s_Instance == null)
			{
				s_Instance = FindObjectOfType(typeof(UIGamepadManager)) as UIGamepadManager;
				if(s_Instance == null && Application.isEditor)
				{
					Debug.LogError("Could not locate a UIGampadManager object. You should have exactly one UIGampadManager in the scene.");
				}
			}
			return s_Instance;
		}
	}
	
	/// <summary>
	/// Does the same lookup and caching as instance but logs nothing, so callers can test for a
	/// manager before using it.
	/// </summary>
	public static bool Exists()
	{
		if(s_Instance == null)
		{
			s_Instance = FindObjectOfType(typeof(UIGamepadManager)) as UIGamepadManager;
		}
		return s_Instance != null;
	}
	
	/// <summary>
	/// Must be assigned before HoverFocusTo runs with setLast true, because that path calls
	/// SetLastFocusedButtonToPanel on it.
	/// </summary>
	public IGameEngine gameEngine;
	/// <summary>
	/// Pairs of input button name and control, polled in Update; a name registered twice fires each
	/// of its controls.
	/// </summary>
	private List<HotkeyInfo> hotkeys;
	
	/// <summary>
	/// Per-GameObject state kept in infoDict; for a scroll list it holds the button that was last
	/// focused inside it.
	/// </summary>
	public class UIGamepadInfo
	{
		public UIListButton lastHoveredListButton;
	}

	/// <summary>
	/// Direction passed to UIGamepadCompass.GetNext; NONE is not produced by the stick code here.
	/// </summary>
	public enum GAMEPAD_DIRECTION
	{
		UP,
		DOWN,
		LEFT,
		RIGHT,
		NONE
	}
	
	public class HotkeyInfo
	{
		public HotkeyInfo(string theTrigger, AutoSpriteControlBase theControl)
		{
			trigger = theTrigger;
			control = theControl;
		}
		
		public string trigger;
		public AutoSpriteControlBase control;
	}
	
	/// <summary>
	/// Colour written to renderer.material.color when a control loses focus; outlineColor is
	/// written when it gains focus.
	/// </summary>
	public Color defaultColor = Color.black;
	public Color outlineColor = Color.red;
	
	// for now, these are public, maybe calculate these dynamically depending on the device
	public float scrollTimeThreshold = 0.15f;
	// How long a tap with a mouse or touch should wait before registering the tap, you may want to do something like a button move so it looks like it gets pressed
	public float invokeDelayOnTap = 0.15f;
	
	/// <summary>
	/// Easing curve used together with listEaseTime when a focused list item is scrolled into view.
	/// </summary>
	public EZAnimation.EASING_TYPE listEaseType;
	
	public bool mirrorCompasses = true;		// analog stick mirrors ui compass
	
	public float listEaseTime = 0.25f;
	
	/// <summary>
	/// Returns the focused control's GameObject, or null when nothing is focused.
	/// </summary>
	public GameObject ActiveControl
	{
		get
		{
			if(activeControl == null)
			{
				return null;
			}
			return activeControl.gameObject;
		}
	}

	UIManager uiManager;

	/// <summary>
	/// Creates the collections and the shared pointer before Start or Update can use them. It also
	/// seeds both per-axis repeat thresholds from scrollTimeThreshold; PollGamepadStick re-seeds
	/// them on every new press.
	/// </summary>
	void Awake()
	{
		hotkeys = new List<HotkeyInfo>();
		ptr = new POINTER_INFO();
		scrollTimeThresholdVertical = scrollTimeThreshold;
		scrollTimeThresholdHorizontal = scrollTimeThreshold;
		
		infoDict = new Dictionary<int, UIGamepadInfo>();
	}
	
	private Dictionary<int, UIGamepadInfo> infoDict;

	/// <summary>
	/// Expects a UIManager on the same GameObject; SendTAP_WithFakedDelay sets its blockInput.
	/// </summary>
	void Start()
	{
		uiManager = gameObject.GetComponent<UIManager>();

		TeamUtility.IO.InputAdapter.Instance.InputDeviceChanged += Instance_InputDeviceChanged;
	}
	
	/// <summary>
	/// Switching to a joystick re-shows the hover on the current control. Switching to any other
	/// device clears the hover visuals but keeps activeControl, so focus comes back to the same
	/// control later.
	/// </summary>
	void Instance_InputDeviceChanged (TeamUtility.IO.InputDevice obj)
	{
		if(obj == TeamUtility.IO.InputDevice.Joystick)
		{
			// as long as we are connected, we show it. Not sure if this should be happening magically
			if(activeControl != null)
			{
 				HoverFocusTo(activeControl.gameObject, true);
			}
		}
		else
		{
			RemoveHoverFrom(activeControl);
		}
	}
	
	public void RegisterHotkey(string theTrigger, AutoSpriteControlBase theControl)
	{
		hotkeys.Add(new HotkeyInfo(theTrigger, theControl));
	}
	
	/// <summary>
	/// Entries are keyed by GetInstanceID and created on first request, so the result is never
	/// null.
	/// </summary>
	public UIGamepadInfo GetUIGamepadInfo(GameObject theGO)
	{
		int id = theGO.GetInstanceID();
		if(!infoDict.ContainsKey(id))
		{
			infoDict.Add(id, new UIGamepadInfo());
		}
		return infoDict[id];
	}
	
	/// <summary>
	/// Clearing activeControl makes the next move fall back through FindAndHoverToAnActiveControl,
	/// which tries activeCompass next.
	/// </summary>
	public void RemoveHoverFromCurrent()
	{
		RemoveHoverFrom(activeControl);
		
		activeControl = null;
	}
	
	/// <summary>
	/// Sends MOVE_OFF so the control leaves its hover state, then resets its tint; a null control
	/// is ignored.
	/// </summary>
	private void RemoveHoverFrom(AutoSpriteControlBase unfocusedControl)
	{
		if(unfocusedControl == null)
		{
			return;
		}
		
		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.MOVE_OFF;
		unfocusedControl.OnInput(ptr);
		unfocusedControl.renderer.material.color = UIGamepadManager.instance.defaultColor;
	}
	
	/// <summary>
	/// Only resets the tint; unlike RemoveHoverFrom it sends no event and does not check for null.
	/// </summary>
	public void RemoveOutline(AutoSpriteControlBase unfocusedControl)
	{
		unfocusedControl.renderer.material.color = UIGamepadManager.instance.defaultColor;
	}
	
	/// <summary>
	/// Moves focus like HoverFocusTo, but sends no MOVE event to the control, tints only when
	/// showOutline is set, and never calls SetLastFocusedButtonToPanel.
	/// </summary>
	public void FakeHoverFocusTo(GameObject focusObject, bool showOutline = true)
	{
		// Recorded before the input checks below, so the first object requested becomes a fallback
		// target even when no gamepad is in use.
		if(firstHoverObject == null)
		{
			firstHoverObject = focusObject;
		}
		
		// Returns only when the joystick is neither in use nor plugged in; either one alone is
		// enough to proceed.
		if((TeamUtility.IO.InputAdapter.IsUsingJoystick() == false) && (TeamUtility.IO.InputAdapter.Instance.JoystickPluged==false))
		{
			return;
		}
		
		if(focusObject == null)
		{
			return;
		}
		
		// because of how gameobjects are active/inactive at different times, we wait until the object is active before hovering over it
		if(focusObject.active == false)
		{
			// The object is activated but not focused; focus lands only when a later call finds it
			// active.
			focusObject.active = true;
			return;
		}

		AutoSpriteControlBase previousControl = activeControl;
		
		// new code to get UIListButton's from a UIScrollList..will have bugs because we're hitting the first item in list. In the Edit Deck screen, this messes things up and the cursor is never empty...I think anyway.. but it doesn't properly track which item was hovered over
		AutoSpriteControlBase hitControl = focusObject.GetComponent<AutoSpriteControlBase>();
		if(hitControl == null)
		{
			// For a scroll list, focus goes to the button last hovered in that list, or to item 0
			// when there is none.
			UIScrollList hitScrollList = focusObject.GetComponent<UIScrollList>();
			if(hitScrollList != null)
			{
				UIGamepadInfo info = GetUIGamepadInfo(focusObject);
				IUIListObject listObject = hitScrollList.GetItem(0);

				// Hack!
				if(info.lastHoveredListButton != null)
				{
					hitControl = info.lastHoveredListButton;
					hitControl.gameObject.active = true;
				}
				else if(listObject is AutoSpriteControlBase)
				{
					hitControl = listObject as AutoSpriteControlBase;
					hitControl.gameObject.active = true;
				}
				else
				{
					Debug.Log("Unsupported List content hit in UIGamepadManager");
					return;
				}
			}
		}
		
		if(hitControl == null)
		{
			Debug.LogError("UIGamepadManager unsupported UIGamepadManager control hit");
			return;
		}

		// The outline needs a plugged joystick as well as showOutline.
		if(TeamUtility.IO.InputAdapter.Instance.JoystickPluged && showOutline)
		{
			hitControl.renderer.material.color = UIGamepadManager.instance.outlineColor;
		}
		
		activeControl = hitControl;
		activeCompass = activeControl.gameObject.GetComponent<UIGamepadCompass>();
		
		if(activeControl is IUIListObject)
		{
			// if it was a IUIListObject then we need to make sure the UIScrollList is scrolled to it
			IUIListObject hitListObject = activeControl as IUIListObject;
			// Assumes the list item has a UIGamepadCompass whose parentCompass refers to the
			// owning scroll list.
			UIScrollList targetScrollList = activeCompass.parentCompass.scrollList;
			if(targetScrollList == null)
			{
				Debug.LogError("scrollList null");
			}
			else
			{
				targetScrollList.ScrollToItem(hitListObject, listEaseTime, listEaseType);
				
				UIGamepadInfo info = GetUIGamepadInfo(targetScrollList.gameObject);
				// Stored so that a later focus on the list itself returns to this button instead
				// of item 0.
				info.lastHoveredListButton = (UIListButton)activeControl;
			}
		}
		
		// The old control is un-hovered only after the new one is set, and not at all when the
		// same control is focused again.
		if(previousControl != null && previousControl != activeControl)
		{
			RemoveHoverFrom(previousControl);
		}
	}
	
	/// <summary>
	/// setLast controls whether gameEngine is told about the newly focused button.
	/// </summary>
	public void HoverFocusTo(GameObject focusObject, bool setLast = true)
	{
		if(firstHoverObject == null)
		{
			firstHoverObject = focusObject;
		}
		
		if((TeamUtility.IO.InputAdapter.IsUsingJoystick() == false) && (TeamUtility.IO.InputAdapter.Instance.JoystickPluged==false))
		{
			return;
		}
		
		if(focusObject == null)
		{
			return;
		}
		
		// because of how gameobjects are active/inactive at different times, we wait until the object is active before hovering over it
		if(focusObject.active == false)
		{
			focusObject.active = true;
			return;
		}

		AutoSpriteControlBase previousControl = activeControl;
		
		// new code to get UIListButton's from a UIScrollList..will have bugs because we're hitting the first item in list. In the Edit Deck screen, this messes things up and the cursor is never empty...I think anyway.. but it doesn't properly track which item was hovered over
		AutoSpriteControlBase hitControl = focusObject.GetComponent<AutoSpriteControlBase>();
		if(hitControl == null)
		{
			UIScrollList hitScrollList = focusObject.GetComponent<UIScrollList>();
			if(hitScrollList != null)
			{
				UIGamepadInfo info = GetUIGamepadInfo(focusObject);
				IUIListObject listObject = hitScrollList.GetItem(0);

				// Hack!
				if(info.lastHoveredListButton != null)
				{
					hitControl = info.lastHoveredListButton;
					hitControl.gameObject.active = true;
				}
				else if(listObject is AutoSpriteControlBase)
				{
					hitControl = listObject as AutoSpriteControlBase;
					hitControl.gameObject.active = true;
				}
				else
				{
					Debug.Log("Unsupported List content hit in UIGamepadManager");
					return;
				}
			}
		}
		
		if(hitControl == null)
		{
			Debug.LogError("UIGamepadManager unsupported UIGamepadManager control hit");
			return;
		}

		// The MOVE event puts the control into its hover state, as a pointer moving over it would.
		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.MOVE;
		hitControl.OnInput(ptr);
		if(TeamUtility.IO.InputAdapter.Instance.JoystickPluged)
		{
			hitControl.renderer.material.color = UIGamepadManager.instance.outlineColor;
		}
		
		activeControl = hitControl;
		activeCompass = activeControl.gameObject.GetComponent<UIGamepadCompass>();
		
		if(activeControl is IUIListObject)
		{
			// if it was a IUIListObject then we need to make sure the UIScrollList is scrolled to it
			IUIListObject hitListObject = activeControl as IUIListObject;
			UIScrollList targetScrollList = activeCompass.parentCompass.scrollList;
			if(targetScrollList == null)
			{
				Debug.LogError("scrollList null");
			}
			else
			{
				targetScrollList.ScrollToItem(hitListObject, listEaseTime, listEaseType);
				
				UIGamepadInfo info = GetUIGamepadInfo(targetScrollList.gameObject);
				info.lastHoveredListButton = (UIListButton)activeControl;
			}
		}
		if(setLast)
		{
			// Runs before the previous control is un-hovered, with activeControl already pointing
			// at the new control.
			gameEngine.SetLastFocusedButtonToPanel();
		}
		if(previousControl != null && previousControl != activeControl)
		{
			RemoveHoverFrom(previousControl);
		}
	}
	
	void SendTAP(IUIObject uiobject)
	{
		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		uiobject.OnInput(ptr);
	}
	
	/// <summary>
	/// True while a delayed tap is pending; Update skips all polling during that time.
	/// </summary>
	bool skipInputPolling = false;
	
	/// <summary>
	/// Plays the click sound, shows the button as ACTIVE, waits, then sends the TAP. When timeScale
	/// is below 1 it waits on real time instead, because WaitForSeconds is scaled. At timeScale
	/// 0.5, for example, WaitForSeconds(0.15) would take 0.3 real seconds, and at 0 it would never
	/// end.
	/// </summary>
	IEnumerator SendTAP_WithFakedDelay(float invokeDelay, UIButton button)
	{
		if(button.soundOnClick != null)
		{
			button.soundOnClick.PlayOneShot(button.soundOnClick.clip);
		}
		
		// Both flags hold off further input until the tap has been delivered.
		skipInputPolling = true;
		uiManager.blockInput = true;
		button.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
		if(Time.timeScale < 1.0f)
		{
			float pauseEndTime = Time.realtimeSinceStartup + invokeDelay;
			while (Time.realtimeSinceStartup < pauseEndTime)
			{
				yield return null;
			}
		}
		else
		{
			yield return new WaitForSeconds(invokeDelay);
		}
		
		AudioSource clickSound_saved = button.soundOnClick;
		// The sound already played at the start, so it is detached during the TAP to avoid playing
		// it twice, then restored.
		button.soundOnClick = null;
		SendTAP(button);
		button.soundOnClick = clickSound_saved;

		skipInputPolling = false;
		uiManager.blockInput = false;
	}
	
	/// <summary>
	/// Repeat buttons get PRESS now and RELEASE when Submit goes up. Other buttons get a delayed
	/// TAP. Any other control gets an immediate TAP, followed by MOVE if it is still focused, to
	/// restore its hover look.
	/// </summary>
	private void HandleTap(AutoSpriteControlBase control)
	{
		if(control == null)
		{
			return;
		}
		
		if(control is UIButton)
		{
			UIButton button = control as UIButton;
			if(button.repeat)
			{
				ptr.Reset(0);
				ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
				button.OnInput(ptr);
			}
			else
			{
				StartCoroutine(SendTAP_WithFakedDelay(invokeDelayOnTap, button));
			}
		}
		else
		{
			SendTAP(control);
			if(control == activeControl)
			{
				ptr.Reset(0);
				ptr.evt = POINTER_INFO.INPUT_EVENT.MOVE;
				control.OnInput(ptr);
			}
		}
	}


	/// <summary>
	/// After RELEASE, a button that is still focused is put into OVER so it keeps looking hovered.
	/// </summary>
	private void ReleaseButton(UIButton button)
	{
		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
		button.OnInput(ptr);
		
		if(button == activeControl)
		{
			// this looks bad, OVER looks good
			button.SetControlState(UIButton.CONTROL_STATE.OVER);
		}
	}
	
	/// <summary>
	/// An axis reading must reach ±0.65 to count; for example 0.6 or -0.6 is treated as 0.
	/// </summary>
	private float deadzone = 0.65f;
	private bool useGamepadIfAvailable = true;
	private UIGamepadCompass activeCompass = null;
	private AutoSpriteControlBase activeControl;
	private POINTER_INFO ptr;
	
	private GameObject firstHoverObject = null;
	
	float scrollTimeThresholdVertical;
	/// <summary>
	/// Filtered axis value from the previous poll; 0 means the next non-zero value is a fresh
	/// press.
	/// </summary>
	float prevStickVertical;
	/// <summary>
	/// Direction code of the current hold: -1 for a positive axis, 1 for a negative one.
	/// </summary>
	int stickVerticalDir;
	/// <summary>
	/// Seconds the same direction has been held since the last repeat step.
	/// </summary>
	float stickVerticalCounter;
	
	float scrollTimeThresholdHorizontal;
	float prevStickHorizontal;
	int stickHorizontalDir;
	float stickHorizontalCounter;
	
	/// <summary>
	/// Returns null when there is no compass or nothing is focused, so HoverFocusTo(null) then does
	/// nothing.
	/// </summary>
	GameObject GetNextGameObject(UIGamepadCompass compass, GAMEPAD_DIRECTION dir)
	{
		if(compass == null)
		{
			return null;
		}
		
		if(activeControl != null)
		{
			// no nav unless we're "hovering"
			if(compass != null)
			{
				return compass.GetNext(dir);
			}
			else
			{
				Debug.LogError("Trying to gamepad navigate away from object that doesn't have a UIGamepadCompass");
			}
		}

		return null;
	}
	
	/// <summary>
	/// Fallback order for gaining focus: the current control, the current compass, the first object
	/// ever requested, the first scene compass that is not on a list button, and finally any
	/// compass.
	/// </summary>
	private void FindAndHoverToAnActiveControl()
	{
		if(activeControl != null)
		{
			HoverFocusTo(activeControl.gameObject);
			return;
		}
		
		if(activeCompass != null)
		{
			HoverFocusTo(activeCompass.gameObject);
			return;
		}
		
		if(firstHoverObject != null)
		{
			HoverFocusTo(firstHoverObject);
			return;
		}
		
		// it wasn't normal list button, look for the first visible compass
		Object[] compasses = FindObjectsOfType(typeof(UIGamepadCompass));
		for(int i=0; i<compasses.Length; i++)
		{
			UIGamepadCompass compass = (UIGamepadCompass)compasses[i];
			UIListButton listButtonComponent = compass.gameObject.GetComponent<UIListButton>();
			// we don't want to return list buttons as our hover target, use their update to take care of that
			if(listButtonComponent == null)
			{
				HoverFocusTo(compass.gameObject);
				return;
			}
		}
		
		activeCompass = FindObjectOfType(typeof(UIGamepadCompass)) as UIGamepadCompass;
		HoverFocusTo(activeCompass.gameObject);
	}
	
	/// <summary>
	/// When no compass is active it first tries to set up focus; if that succeeds, the same press
	/// also steps once from the new compass.
	/// </summary>
	void MoveGamepadPointer(GAMEPAD_DIRECTION gdir)
	{
		if(activeCompass == null)
		{
			FindAndHoverToAnActiveControl();
		}
		
		HoverFocusTo(GetNextGameObject(activeCompass, gdir));
	}
	
	void MoveVertical(int dir)
	{
		// dir > 0 means DOWN. PollGamepadStick passes -1 for a positive axis, so pushing up gives
		// UP.
		GAMEPAD_DIRECTION gdir = dir > 0 ? GAMEPAD_DIRECTION.DOWN : GAMEPAD_DIRECTION.UP;
		MoveGamepadPointer(gdir);
	}

	void MoveHorizontal(int dir)
	{
		// dir > 0 means LEFT, so a positive axis (dir -1) moves RIGHT.
		GAMEPAD_DIRECTION gdir = dir > 0 ? GAMEPAD_DIRECTION.LEFT : GAMEPAD_DIRECTION.RIGHT;
		MoveGamepadPointer(gdir);
	}

	/// <summary>
	/// Checks the flags on UIManager.instance rather than the uiManager field.
	/// </summary>
	void Update()
	{
		// only scan for gamepad input, not allowing gamepad + mouse/touch for now
		if(UIManager.instance.blockInput == true || UIManager.instance.blockInputHard == true)
		{
			return;
		}
		
		if(skipInputPolling)
		{
			return;	
		}
		
		if(TeamUtility.IO.InputAdapter.IsUsingJoystick())
		{
			PollGamepadStick();

			for(int i = 0; i < hotkeys.Count; i++)
			{
				// Hotkeys are read with Unity's Input.GetButtonDown by name; Submit below is read
				// through TeamUtility input ids 0 and 1.
				if(Input.GetButtonDown(hotkeys[i].trigger))
				{
					HandleTap(hotkeys[i].control);
				}
			}
			// Submit down on either id taps the focused control. Because of the else-if, a down
			// and an up in the same frame handle only the down.
			if(TeamUtility.IO.InputManager.GetButtonDown(TeamUtility.IO.InputAdapter.Instance.GetNameId("Submit",0)) || TeamUtility.IO.InputManager.GetButtonDown(TeamUtility.IO.InputAdapter.Instance.GetNameId("Submit",1)))
			{
				HandleTap(activeControl);
			}
			else if(TeamUtility.IO.InputManager.GetButtonUp(TeamUtility.IO.InputAdapter.Instance.GetNameId("Submit",0)) || TeamUtility.IO.InputManager.GetButtonUp(TeamUtility.IO.InputAdapter.Instance.GetNameId("Submit",1)))
			{
				if(activeControl is UIButton)
				{
					ReleaseButton(activeControl as UIButton);
				}
			}
		}
	}
	
	/// <summary>
	/// Each axis is read from up to four sources in order: stick id 0, stick id 1, d-pad id 0,
	/// d-pad id 1. Each reading inside the deadzone becomes 0, and the first non-zero one wins. For
	/// example, 0.3 on id 0 is zeroed, so -0.9 on id 1 is used.
	/// </summary>
	void PollGamepadStick()
	{
		float vert = 0f;
		vert = TeamUtility.IO.InputManager.GetAxisRaw(TeamUtility.IO.InputAdapter.Instance.GetNameId("Vertical", 0));
		if(vert < deadzone && vert > -deadzone)
		{
			vert = 0f;
		}
		
		if(Mathf.Approximately(vert, 0.0f))
		{
			vert = TeamUtility.IO.InputManager.GetAxisRaw(TeamUtility.IO.InputAdapter.Instance.GetNameId("Vertical", 1));
		}
		if(vert < deadzone && vert > -deadzone)
		{
			vert = 0f;
		}

		if(Mathf.Approximately(vert, 0.0f))
		{
			vert = TeamUtility.IO.InputManager.GetAxisRaw(TeamUtility.IO.InputAdapter.Instance.GetNameId("DPADVertical", 0));
		}
		if(vert < deadzone && vert > -deadzone)
		{
			vert = 0f;
		}
		
		if(Mathf.Approximately(vert, 0.0f))
		{
			vert = TeamUtility.IO.InputManager.GetAxisRaw(TeamUtility.IO.InputAdapter.Instance.GetNameId("DPADVertical", 1));
		}
		if(vert < deadzone && vert > -deadzone)
		{
			vert = 0f;
		}
		
		if(vert != 0f)
		{
			#region MOVE FOCUS VERTICALLY
			// A fresh press resets the repeat timing and moves one step at once.
			if(prevStickVertical == 0f)
			{
				// first time the stick is pressed
				scrollTimeThresholdVertical = scrollTimeThreshold;
		
				stickVerticalDir = vert > 0f ? -1 : 1;
				MoveVertical(stickVerticalDir);
				stickVerticalCounter = 0f;
			}
			else
			{
				int dir  = vert > 0f ? -1 : 1;
				if(dir == stickVerticalDir)
				{
					stickVerticalCounter+=Time.deltaTime;
					// A while loop allows several steps in one long frame: with a 0.15 threshold,
					// a single 0.4 s frame moves twice (0.4 to 0.25 to 0.1).
					while(stickVerticalCounter > scrollTimeThresholdVertical)
					{
						// same direction as before, scroll inertia
						MoveVertical(stickVerticalDir);
						stickVerticalCounter -= scrollTimeThresholdVertical;
					}
				}
				else
				{
					// A direction reversal restarts the timing and moves at once in the new
					// direction.
					scrollTimeThresholdVertical = scrollTimeThreshold;
					
					stickVerticalCounter = 0f;
					stickVerticalDir = dir;
					MoveVertical(stickVerticalDir);
				}
			}
			#endregion
		}
		else
		{
			// A released axis clears the counter, and prevStickVertical becomes 0 so the next push
			// counts as a fresh press.
			scrollTimeThresholdVertical = scrollTimeThreshold;
			stickVerticalCounter = 0f;
		}
		prevStickVertical = vert;
		
		float horz = 0f;
		horz = TeamUtility.IO.InputManager.GetAxisRaw(TeamUtility.IO.InputAdapter.Instance.GetNameId("Horizontal", 0));
		if(horz < deadzone && horz > -deadzone)
		{
			horz = 0f;
		}
		
		if(Mathf.Approximately(horz, 0.0f))
		{
			horz = TeamUtility.IO.InputManager.GetAxisRaw(TeamUtility.IO.InputAdapter.Instance.GetNameId("Horizontal", 1));
		}
		if(horz < deadzone && horz > -deadzone)
		{
			horz = 0f;
		}
		
		if(Mathf.Approximately(horz, 0.0f))
		{
			horz = TeamUtility.IO.InputManager.GetAxisRaw(TeamUtility.IO.InputAdapter.Instance.GetNameId("DPADHorizontal", 0));
		}
		if(horz < deadzone && horz > -deadzone)
		{
			horz = 0f;
		}
		
		if(Mathf.Approximately(horz, 0.0f))
		{
			horz = TeamUtility.IO.InputManager.GetAxisRaw(TeamUtility.IO.InputAdapter.Instance.GetNameId("DPADHorizontal", 1));
		}
		if(horz < deadzone && horz > -deadzone)
		{
			horz = 0f;
		}
		
		if(horz != 0f)
		{
			
			if(prevStickHorizontal == 0f)
			{
				// first time the stick is pressed
				scrollTimeThresholdHorizontal = scrollTimeThreshold;
				
				// fake horizontal axis is the opposite of what Unity reports unfortunately
				stickHorizontalDir = horz > 0f ? -1 : 1;
				MoveHorizontal(stickHorizontalDir);
				stickHorizontalCounter = 0f;
			}
			else
			{
				int dir  = horz > 0f ? -1 : 1;
				if(dir == stickHorizontalDir)
				{
					stickHorizontalCounter+=Time.deltaTime;
					// Same catch-up repeat as the vertical axis, using the horizontal counter and
					// threshold.
					while(stickHorizontalCounter > scrollTimeThresholdHorizontal)
					{
						// same direction as before, scroll inertia
						MoveHorizontal(stickHorizontalDir);
						stickHorizontalCounter -= scrollTimeThresholdHorizontal;
					}
				}
				else
				{
					scrollTimeThresholdHorizontal = scrollTimeThreshold;
					// direction change
					stickHorizontalCounter = 0f;
					stickHorizontalDir = dir;
					MoveHorizontal(stickHorizontalDir);
				}
			}
		}
		else
		{
			// Releasing the horizontal axis resets its timing, so the next push moves immediately.
			scrollTimeThresholdHorizontal = scrollTimeThreshold;
			stickHorizontalCounter = 0f;
		}
		prevStickHorizontal = horz;
	}
}
