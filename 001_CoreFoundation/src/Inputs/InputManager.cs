/*
 * Turns raw touches, or mouse buttons 0 to 2 when no touch is present, into per-frame gesture
 * events. Update resets the per-kind lists and feeds each finger or button through
 * ProcessInputTouch, which updates that id's StateInfo and appends InputData to the lists.
 * ProcessMultiClick then merges this frame's clicks into a list kept across frames, and each
 * nonempty list is passed to its event. When a pick selector is set, click, hold and slide only
 * count while the pointer stays over the object picked at press.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CoreFoundation.Inputs
{
	public static class InputManager
	{
		/// <summary>
		/// Per finger or button state kept across frames; downTime starts at creation time until
		/// the first press sets it.
		/// </summary>
		protected class StateInfo
		{
			public float downTime = Time.realtimeSinceStartup;
			public Vector3 downPos = Vector3.zero;
			public Vector3 lastDownPos = Vector3.zero;
			// No click yet, so the first click of a button or finger is never a double click.
			public float clickTime = float.MinValue;
			public float slidingTime = Time.realtimeSinceStartup;
			public bool holdingState = false;
			public bool slidingState = false;
			public GameObject pickObject = null;
			public GameObject lastPickObject = null;
			/// <summary>
			/// Recent positions from the last SlidingMinTime seconds of a press; the oldest one is
			/// the reference for slide distance.
			/// </summary>
			public Queue<HoldInfo> holdingQueue = new Queue<HoldInfo>();
		}

		protected struct HoldInfo
		{
			public float time;
			public Vector3 pos;

			public HoldInfo(float time, Vector3 pos)
			{
				this.time = time;
				this.pos = pos;
			}
		}

		public static event System.Action<List<InputData>> Down;
		public static event System.Action<List<InputData>> Up;
		public static event System.Action<List<InputData>> Click;
		public static event System.Action<List<InputData>> MultiClick;
		public static event System.Action<List<InputData>> DoubleClick;
		public static event System.Action<List<InputData>> Holding;
		public static event System.Action<List<InputData>> Sliding;

		public static float ClickInterval { get; set; }
		public static float MultiClickInterval { get; set; }
		public static float DoubleClickInterval { get; set; }
		public static float SlidingMinTime { get; set; }
		public static int SlidingMinPixel { get; set; }
		public static float HoldingMinTime { get; set; }
		public static bool HoldingTosliding { get; set; }

		public static bool EnableInput { get; set; }
		public static bool DebugMessage { get; set; }
		/// <summary>
		/// Valid area in screen fractions from 0 to 1; the default covers the whole screen.
		/// </summary>
		public static Rect ValidRect { get; set; }

		/// <summary>
		/// The same List objects are passed to handlers each frame and cleared on the next Update,
		/// so a handler that needs the data later must copy it.
		/// </summary>
		private static List<InputData> upEvents = new List<InputData>();
		private static List<InputData> downEvents = new List<InputData>();
		private static List<InputData> clickEvents = new List<InputData>();
		private static List<InputData> doubleClickEvents = new List<InputData>();
		private static List<InputData> holdingEvents = new List<InputData>();
		private static List<InputData> slidingEvents = new List<InputData>();
		private static List<InputData> multiClickEvents = new List<InputData>();

		/// <summary>
		/// Keyed by touch fingerId or mouse button index, so finger 0 and the left mouse button
		/// share one entry.
		/// </summary>
		private static Dictionary<int, StateInfo> stateInfoMap = new Dictionary<int, StateInfo>();
		private static System.Func<Camera, bool> validPositionCallback = null;
		/// <summary>
		/// Maps a screen position to the object under it; PickObject compares its result with the
		/// object picked at press.
		/// </summary>
		private static System.Func<Vector3, GameObject> pickSelectorCallback = null;

		static InputManager()
		{
			ValidRect = new Rect(0f, 0f, 1f, 1f);
			ClickInterval = 0.3f;
			MultiClickInterval = 0.3f;
			DoubleClickInterval = 0.35f;
			SlidingMinTime = 0.1f;
			SlidingMinPixel = 100;
			HoldingMinTime = 0.1f;
			HoldingTosliding = true;
			EnableInput = true;
			DebugMessage = false;
		}

		/// <summary>
		/// Drops every event handler; settings, callbacks and per-id state are left as they are.
		/// </summary>
		public static void Destory()
		{
			Down = null;
			Up = null;
			Click = null;
			MultiClick = null;
			DoubleClick = null;
			Holding = null;
			Sliding = null;
		}

		public static void SetValidPosition(System.Func<Camera, bool> validPosition)
		{
			validPositionCallback = validPosition;
		}

		public static void SetPickSelector(System.Func<Vector3, GameObject> pickSelector)
		{
			pickSelectorCallback = pickSelector;
		}

		internal static void Update()
		{
			if (EnableInput == false) return;
			// multiClickEvents is not cleared here; it carries the latest click per id across
			// frames until ProcessMultiClick ages it out.
			downEvents.Clear();
			upEvents.Clear();
			clickEvents.Clear();
			doubleClickEvents.Clear();
			holdingEvents.Clear();
			slidingEvents.Clear();

			// Touches take precedence; the mouse is read only in frames with no touch.
			if (Input.touchCount > 0)
			{
				for (int i = 0; i < Input.touchCount; ++i)
				{
					var touch = Input.GetTouch(i);
					ProcessInputTouch(touch.fingerId, touch.phase, touch.position);
				}
			}
			else
			{
				// All three buttons use the same cursor position; an idle button maps to Canceled,
				// which ProcessInputTouch ignores.
				ProcessInputTouch(0, GetMouseTouchState(0), Input.mousePosition);
				ProcessInputTouch(1, GetMouseTouchState(1), Input.mousePosition);
				ProcessInputTouch(2, GetMouseTouchState(2), Input.mousePosition);
			}
			ProcessMultiClick();

			// Events fire in a fixed order: Down, Up, Click, MultiClick, DoubleClick, Holding,
			// Sliding.
			if (downEvents.Count > 0 && null != Down)
				Down(downEvents);

			if (upEvents.Count > 0 && null != Up)
				Up(upEvents);

			if (clickEvents.Count > 0 && null != Click)
				Click(clickEvents);

			if (multiClickEvents.Count > 0 && null != MultiClick)
				MultiClick(multiClickEvents);

			if (doubleClickEvents.Count > 0 && null != DoubleClick)
				DoubleClick(doubleClickEvents);

			if (holdingEvents.Count > 0 && null != Holding)
				Holding(holdingEvents);

			if (slidingEvents.Count > 0 && null != Sliding)
				Sliding(slidingEvents);

			if (DebugMessage == false)
				return;

			if (downEvents.Count > 0)
			{
				for (int i = 0; i < downEvents.Count; ++i)
				{
					var inputData = downEvents[i];
					Log.Warning("Down: Id=" + inputData.Id + " Pos=" + inputData.Current);
				}
			}

			if (upEvents.Count > 0)
			{
				for (int i = 0; i < upEvents.Count; ++i)
				{
					var inputData = upEvents[i];
					Debug.LogWarning("Up: Id=" + inputData.Id + " Pos=" + inputData.Current);
				}
			}

			if (clickEvents.Count > 0)
			{
				for (int i = 0; i < clickEvents.Count; ++i)
				{
					var inputData = clickEvents[i];
					Log.Warning("Click: Id=" + inputData.Id + " Pos=" + inputData.Current);
				}
			}
			if (multiClickEvents.Count > 0)
			{
				for (int i = 0; i < multiClickEvents.Count; ++i)
				{
					var inputData = multiClickEvents[i];
					Log.Warning("MultiClick: Id=" + inputData.Id + " Pos=" + inputData.Current);
				}
			}
			if (doubleClickEvents.Count > 0)
			{
				for (int i = 0; i < doubleClickEvents.Count; ++i)
				{
					var inputData = doubleClickEvents[i];
					Log.Warning("DClick: Id=" + inputData.Id + " Pos=" + inputData.Current);
				}
			}

			if (holdingEvents.Count > 0)
			{
				for (int i = 0; i < holdingEvents.Count; ++i)
				{
					var inputData = holdingEvents[i];
					Log.Warning("Holding: Id=" + inputData.Id + " Pos=" + inputData.Current);
				}
			}

			if (slidingEvents.Count > 0)
			{
				for (int i = 0; i < slidingEvents.Count; ++i)
				{
					var inputData = slidingEvents[i];
					Log.Warning("Sliding: Id=" + inputData.Id + " Begin=" + inputData.Start + " End=" + inputData.Current);
				}
			}
		}

		/// <summary>
		/// Creates an id's state on first use, so a release can arrive before any press is
		/// recorded.
		/// </summary>
		private static StateInfo GetStateInfo(int buttonId)
		{
			StateInfo stateInfo = null;
			if (stateInfoMap.TryGetValue(buttonId, out stateInfo) == false)
			{
				stateInfo = new StateInfo();
				stateInfoMap.Add(buttonId, stateInfo);
			}
			return stateInfo;
		}

		private static void ProcessInputTouch(int buttonId, TouchPhase touchState, Vector3 mousePosition)
		{
			if (touchState == TouchPhase.Ended)
			{
				// A release is handled without the ValidRect test, so Up is reported even outside
				// the valid area.
				StateInfo stateInfo = GetStateInfo(buttonId);

				upEvents.Add(new InputData(buttonId, mousePosition));

				// A click needs the pointer to be over the same picked object as at press, or no
				// selector at all.
				if (PickObject(stateInfo, mousePosition))
				{
					// A double click needs the same object picked on this press and the previous
					// one, a press no longer than ClickInterval, and a previous click no more than
					// DoubleClickInterval ago. Recording the time again lets a third quick tap
					// count as another double click.
					if (stateInfo.pickObject == stateInfo.lastPickObject && IsTouchDoubleClick(stateInfo))
					{
						stateInfo.clickTime = Time.realtimeSinceStartup;
						doubleClickEvents.Add(new InputData(buttonId, mousePosition, stateInfo.downPos));
					}
					else if (IsTouchClick(stateInfo))
					{
						stateInfo.clickTime = Time.realtimeSinceStartup;
						clickEvents.Add(new InputData(buttonId, mousePosition, stateInfo.downPos));
					}
				}

				// Releasing ends any hold or slide so the next press starts fresh.
				stateInfo.holdingState = false;
				stateInfo.slidingState = false;
			}
			else
			{
				// Presses and moves outside ValidRect are ignored.
				if (ValidScreenPos(mousePosition) == false)
					return;
				if (touchState == TouchPhase.Began)
				{
					StateInfo stateInfo = GetStateInfo(buttonId);
					stateInfo.holdingQueue.Clear();
					stateInfo.downTime = Time.realtimeSinceStartup;
					// The previous press's pick is kept for the double-click test.
					stateInfo.lastDownPos = stateInfo.downPos;
					stateInfo.downPos = mousePosition;
					stateInfo.lastPickObject = stateInfo.pickObject;
					stateInfo.pickObject = null != pickSelectorCallback ? pickSelectorCallback(mousePosition) : null;

					downEvents.Add(new InputData(buttonId, mousePosition));
				}
				else if (touchState == TouchPhase.Moved || touchState == TouchPhase.Stationary)
				{
					StateInfo stateInfo = GetStateInfo(buttonId);
					stateInfo.holdingQueue.Enqueue(new HoldInfo(Time.realtimeSinceStartup, mousePosition));
					HoldInfo peek = stateInfo.holdingQueue.Peek();
					// The entry just added has age zero, so with a non-negative SlidingMinTime the
					// queue keeps at least that one entry.
					while (Time.realtimeSinceStartup - peek.time > SlidingMinTime)
					{
						stateInfo.holdingQueue.Dequeue();
						peek = stateInfo.holdingQueue.Peek();
					}
					// A running slide or hold is reported each frame with the continuation flag
					// true; a slide takes precedence over a hold.
					if (stateInfo.slidingState)
					{
						slidingEvents.Add(new InputData(buttonId, mousePosition, stateInfo.downPos, true));
					}
					else if (stateInfo.holdingState)
					{
						holdingEvents.Add(new InputData(buttonId, mousePosition, stateInfo.downPos, true));
					}
					// Sliding is tested before holding and does not exclude an active hold, so a
					// hold can turn into a slide, after which only sliding is reported.
					if (PickObject(stateInfo, mousePosition))
					{
						if (IsTouchSliding(stateInfo, mousePosition))
						{
							stateInfo.slidingState = true;
							slidingEvents.Add(new InputData(buttonId, mousePosition, stateInfo.downPos, false));
						}
						else if (IsTouchHolding(stateInfo))
						{
							stateInfo.holdingState = true;
							holdingEvents.Add(new InputData(buttonId, mousePosition, stateInfo.downPos, false));
						}
					}
				}
			}
		}

		/// <summary>
		/// Drops entries older than MultiClickInterval by their Time, then stores this frame's
		/// clicks with at most one per id, the newest winning. The list stays nonempty for up to
		/// MultiClickInterval after a click, so MultiClick is raised on each of those frames.
		/// </summary>
		private static void ProcessMultiClick()
		{
			for (int i = 0; i < multiClickEvents.Count; ++i)
			{
				var input = multiClickEvents[i];
				if (Time.realtimeSinceStartup - input.Time > MultiClickInterval)
				{
					multiClickEvents.RemoveAt(i);
					// Stepping back re-reads the index that the next entry just moved into.
					--i;
				}
			}

			for (int i = 0; i < clickEvents.Count; ++i)
			{
				var curr = clickEvents[i];
				bool contains = false;
				for (int j = 0; j < multiClickEvents.Count; ++j)
				{
					var last = multiClickEvents[j];
					if (last.Id == curr.Id)
					{
						contains = true;
						multiClickEvents[j] = curr;
						break;
					}
				}
				if (contains == false)
					multiClickEvents.Add(curr);
			}
		}

		/// <summary>
		/// True with no selector, otherwise only when the object under the position is the one
		/// picked at press.
		/// </summary>
		private static bool PickObject(StateInfo stateInfo, Vector3 mousePosition)
		{
			if (null == pickSelectorCallback)
				return true;
			if (stateInfo.pickObject != pickSelectorCallback(mousePosition))
				return false;
			return true;
		}

		/// <summary>
		/// A short press counts as a click unless it became a slide: for example, at ClickInterval
		/// 0.3 a press of 0.25 s is a click and one of 0.4 s is not.
		/// </summary>
		private static bool IsTouchClick(StateInfo stateInfo)
		{
			if (stateInfo.slidingState)
				return false;

			float elapse = Time.realtimeSinceStartup - stateInfo.downTime;
			return elapse <= ClickInterval;
		}

		private static bool IsTouchDoubleClick(StateInfo stateInfo)
		{
			if (IsTouchClick(stateInfo) == false)
				return false;

			float elapse = Time.realtimeSinceStartup - stateInfo.clickTime;
			return elapse <= DoubleClickInterval;
		}

		/// <summary>
		/// Returns true only at the start of a hold, since holdingState is set right after; later
		/// frames report the hold through the continuation branch.
		/// </summary>
		private static bool IsTouchHolding(StateInfo stateInfo)
		{
			if (stateInfo.holdingState || stateInfo.slidingState)
				return false;

			float elapse = Time.realtimeSinceStartup - stateInfo.downTime;
			if (elapse >= HoldingMinTime)
				return true;
			return false;
		}

		private static bool IsTouchSliding(StateInfo stateInfo, Vector3 currPos)
		{
			if (stateInfo.slidingState)
				return false;

			// Compares against the oldest position in the SlidingMinTime window, so the pointer
			// must move at least SlidingMinPixel within that time. At the default of 100 the
			// squared distance must reach 10000.
			return (currPos - stateInfo.holdingQueue.Peek().pos).sqrMagnitude >= (SlidingMinPixel * SlidingMinPixel);
		}

		/// <summary>
		/// Release is checked first, so a press and release in the same frame counts as Ended and
		/// no Began is seen.
		/// </summary>
		private static TouchPhase GetMouseTouchState(int buttonId)
		{
			TouchPhase result = TouchPhase.Canceled;
			if (UnityEngine.Input.GetMouseButtonUp(buttonId))
			{
				result = TouchPhase.Ended;
			}
			else if (UnityEngine.Input.GetMouseButtonDown(buttonId))
			{
				result = TouchPhase.Began;
			}
			else if (UnityEngine.Input.GetMouseButton(buttonId))
			{
				result = TouchPhase.Moved;
			}
			return result;
		}

		private static bool ValidScreenPos(Vector3 pos)
		{
			Vector3 rangePos = Vector3.zero;
			// Pixels become clamped screen fractions, so off-screen points land on an edge; for
			// example (960, 540) on 1920 x 1080 becomes (0.5, 0.5).
			rangePos.x = Mathf.Clamp01(pos.x / Screen.width);
			rangePos.y = Mathf.Clamp01(pos.y / Screen.height);
			return ValidRect.Contains(rangePos);
		}
	}
}
