/*
 * Plays a timed clip on a timeline. Each tick compares the play head with the window from Firetime
 * to EndTime and pushes Enter, Stay, Exit or reverse events. Their callbacks run the virtual hooks
 * that subclasses override. lastEventType holds the last callback that ran, and it decides what
 * ProcessClip or ProcessAction pushes next. IsInitialized stays false until OnInitialize binds the
 * six callbacks. Clips with zero duration run as instant actions, and OnStop resets the state,
 * restores touched values and reactivates an object this clip switched off.
 */
using System;
using CoreFoundation.Helpers;
using UnityEngine;

namespace Director
{
	[Serializable]
	public abstract class DirectorClip : DirectorGraph
	{
		#region Constants (6)

		/// <summary>
		/// RefreshDisableState compares these values with lastEventType as ints, so their numeric
		/// order decides which event disables the object; None is the default of the deactive
		/// field.
		/// </summary>
		public enum DisablePoint
		{
			None = -1,
			Enter,
			ReverseEnter,
			Stay,
			Exit,
			ReverseExit,
		}

		#endregion Constants

		#region Fields (14)

		[SerializeField]
		[Tooltip("The length of time the clip.")]
		private float duration = 1f;
		[SerializeField]
		[Tooltip("Disables the current clip when the event is triggered.")]
		private DisablePoint deactive = DisablePoint.None;
		[SerializeField]
		[Tooltip("Do you want to restore the modified value when leaving the clip.")]
		private bool restore = false;

		/// <summary>
		/// Set when Enter runs and cleared on reverse exit or after OnStop restores, so OnStop
		/// restores only a clip that was actually entered.
		/// </summary>
		private bool hasTouched = false;
		/// <summary>
		/// Holds the activeSelf seen just before RefreshDisableState switched the object off, so
		/// OnStop turns back on only an object that was active.
		/// </summary>
		private bool disabled = false;
		/// <summary>
		/// ReverseExit stands for the play head being before the clip; both ProcessClip and
		/// ProcessAction treat it as the not-yet-entered state.
		/// </summary>
		private EventType lastEventType = EventType.ReverseExit;

		/// <summary>
		/// Bound once in OnInitialize so each PushEvent reuses these delegates instead of
		/// converting a method group into a new delegate on every tick.
		/// </summary>
		private System.Action onEnterCallback = null;
		private System.Action onExitCallback = null;
		private System.Action onReverseEnterCallback = null;
		private System.Action onReverseExitCallback = null;
		private Action<float> onStayCallback = null;
		private System.Action onReverseExitByConditionCallback = null;

		#endregion Fields

		#region Properties (3)

		public float Duration
		{
			get
			{
				return this.duration;
			}
			set
			{
				// Negative values clamp to zero, e.g. -2 becomes 0, and OnTick then treats the
				// clip as an instant action.
				this.duration = Mathf.Max(0, value);
			}
		}

		public float EndTime
		{
			get
			{
				return this.Firetime + this.duration;
			}
		}

		public override bool IsInitialized
		{
			get
			{
				// True only when the base check passes and OnInitialize has bound all six
				// callbacks.
				return base.IsInitialized
					&& this.onEnterCallback != null
					&& this.onExitCallback != null
					&& this.onReverseExitCallback != null
					&& this.onReverseEnterCallback != null
					&& this.onStayCallback != null
					&& this.onReverseExitByConditionCallback != null;
			}
		}

		#endregion Properties

		#region Methods (21)

		// Protected Methods (12) 

		protected override void OnInitialize()
		{
			base.OnInitialize();

			// must be initilized
			this.lastEventType = EventType.ReverseExit;

			this.onEnterCallback = this.DoEnter;
			this.onExitCallback = this.DoExit;
			this.onReverseExitCallback = this.DoReverseExit;
			this.onReverseEnterCallback = this.DoReverseEnter;
			this.onStayCallback = this.DoStay;
			this.onReverseExitByConditionCallback = this.DoReverseExitByCondition;
		}

		protected override void OnStop()
		{
			// use base eventType
			base.OnStop();
			// restore last eventType
			this.lastEventType = EventType.ReverseExit;
			// clip restore
			// if hasTouched and is restoring
			// after restore the hasTouched must be reset
			if (this.hasTouched && (this.player.PreviewMode || this.player.IsRestore)) {
				this.hasTouched = false;
				this.OnRestoring();
			}
			// restore disabled state
			if (this.disabled) {
				this.disabled = false;
				UObjectHelper.SetActive(this.gameObject, true);
			}
		}

		protected override sealed void OnTick(float playbackTime)
		{
			// A zero-length clip has no window to stay in, so Enter, Stay and Exit all happen at
			// Firetime.
			if (duration == 0) {
				this.ProcessAction(playbackTime);
			} else {
				this.ProcessClip(playbackTime);
			}
			base.OnTick(playbackTime);
		}

		protected virtual void OnEnter()
		{
		}

		protected virtual void OnExit()
		{
		}

		protected virtual void OnReverseEnter()
		{
		}

		protected virtual void OnReverseExit()
		{
		}

		protected virtual void OnStay(float selfTime)
		{
		}

		protected virtual void OnCaching()
		{
		}

		protected virtual void OnRestoring()
		{
		}

		protected override void OnConditionChanged(bool activated)
		{
			// apply base
			base.OnConditionChanged(activated);

			// ignored if else not a valid state
			if (!activated) {
				// reset state
				if (this.lastEventType == EventType.Enter || this.lastEventType == EventType.ReverseEnter || this.lastEventType == EventType.Stay) {
					// Reverse-exits at the current time only while the clip is inside its window;
					// DoReverseExitByCondition has no Condition check, unlike the other Do
					// methods, which return at once when Condition is false.
					this.PushEvent(this.player.PlaybackTime, this.onReverseExitByConditionCallback, EventType.ReverseExit, true);
				}
			}
		}

		protected override void PushEvent(float eventTime)
		{
			float startT = this.Firetime;
			float finishT = startT + this.duration;

			// Handles an event time only inside the inclusive window; e.g. Firetime 2 and duration
			// 3 accept 2 through 5 and ignore 6.
			if (eventTime >= startT && eventTime <= finishT) {
				if (this.duration == 0) {
					this.ProcessAction(eventTime);
				} else {
					this.ProcessClip(eventTime);
				}
			}
		}

		// Internal Methods (5) 

		internal virtual void DoEnter()
		{
			// A false Condition leaves lastEventType unchanged, so the next tick still works from
			// the previous state.
			if (!this.Condition) {
				return;
			}
			this.lastEventType = EventType.Enter;
			this.hasTouched = true;
			// Caches before the user event changes the state, so a restore puts back the original.
			this.OnCaching();
			this.OnEnter();
			// update disable state after user event
			this.RefreshDisableState();
		}


		internal virtual void DoExit()
		{
			if (!this.Condition) {
				return;
			}
			this.lastEventType = EventType.Exit;
			// Before user event
			if (this.restore) {
				this.OnRestoring();
			}
			this.OnExit();
			// update disable state after user event
			this.RefreshDisableState();
		}

		internal virtual void DoReverseEnter()
		{
			if (!this.Condition) {
				return;
			}
			this.lastEventType = EventType.ReverseEnter;
			this.OnReverseEnter();
			// update disable state after user event
			this.RefreshDisableState();
		}

		internal virtual void DoReverseExit()
		{
			if (!this.Condition) {
				return;
			}
			this.lastEventType = EventType.ReverseExit;
			this.hasTouched = false;
			// Unlike DoExit, this restores without checking the restore flag, so moving back
			// before the clip always puts values back.
			this.OnRestoring();
			this.OnReverseExit();
			// update disable state after user event
			this.RefreshDisableState();
		}

		internal virtual void DoStay(float selfTime)
		{
			if (!this.Condition) {
				return;
			}
			this.lastEventType = EventType.Stay;
			this.OnStay(selfTime);

			// update disable state after user event
			this.RefreshDisableState();
		}

		// Private Methods (4) 

		private void DoReverseExitByCondition()
		{
			this.lastEventType = EventType.ReverseExit;
			this.hasTouched = false;
			// Before user event
			if (this.restore) {
				this.OnRestoring();
			}
			this.OnReverseExit();
			// update disable state after user event
			this.RefreshDisableState();
		}

		private void ProcessClip(float playbackTime)
		{
			// get clip data
			float startT = this.Firetime;
			float finishT = this.EndTime;
			// A local copy lets one tick chain several events: a jump from 0 to 6 over a clip from
			// 2 to 5 pushes Enter at 2, then Stay and Exit at 5.
			EventType type = this.lastEventType;

			// fire
			if (playbackTime >= startT && type == EventType.ReverseExit) {
				type = EventType.Enter;
				float lastPlaybackTime = this.player.LastPlaybackTime;
				// If the previous play head was already in the window, Enter fires at the current
				// time, otherwise at startT; with a window of 2 to 5, moving from 2.5 to 3 enters
				// at 3, but moving from 0 to 3 enters at 2.
				if (playbackTime <= finishT && lastPlaybackTime >= startT && lastPlaybackTime <= finishT) {
					PushEvent(playbackTime, onEnterCallback, type, true);
				} else {
					PushEvent(startT, onEnterCallback, type, true);
				}
			}

			// unfire
			if (playbackTime <= finishT && type == EventType.Exit) {
				type = EventType.ReverseEnter;
				// Coming back into the window from after it; if the play head already fell below
				// startT, ReverseEnter is placed at finishT and the progress step below then
				// reverse-exits at startT.
				PushEvent(playbackTime < startT ? finishT : playbackTime, onReverseEnterCallback, type, false);
			}

			// progress
			if (type == EventType.Stay || type == EventType.Enter || type == EventType.ReverseEnter) {
				if (playbackTime > finishT) {
					// fire exit event at finish time
					PushEvent(finishT, onStayCallback, EventType.Stay, true);
					type = EventType.Exit;
					PushEvent(finishT, onExitCallback, type, true);
				} else if (playbackTime < startT) {
					// fire reverse exit event at start time
					PushEvent(startT, onStayCallback, EventType.Stay, false);
					type = EventType.ReverseExit;
					PushEvent(startT, onReverseExitCallback, type, false);
				} else {
					// fire stay event at current time
					type = EventType.Stay;
					PushEvent(playbackTime, onStayCallback, type, true);
				}
			}
		}

		private void ProcessAction(float playbackTime)
		{
			// get action data
			float firetime = this.Firetime;

			// The instant action waits until the play head reaches Firetime, then pushes Enter,
			// Stay and Exit at that same time.
			if (this.lastEventType == EventType.ReverseExit) {
				if (playbackTime >= firetime) {
					PushEvent(firetime, onEnterCallback, EventType.Enter, true);
					PushEvent(firetime, onStayCallback, EventType.Stay, true);
					PushEvent(firetime, onExitCallback, EventType.Exit, true);
				}
			} else if (this.lastEventType == EventType.Exit) {
				// On Firetime itself only when coming back from later, so a held play head does not
				// flip it.
				if (playbackTime < firetime || (playbackTime == firetime && this.player.LastPlaybackTime > firetime)) {
					// Played backwards, the reverse events fire at Firetime in the opposite order
					// and leave the clip in ReverseExit.
					PushEvent(firetime, onReverseEnterCallback, EventType.ReverseEnter, false);
					PushEvent(firetime, onStayCallback, EventType.Stay, false);
					PushEvent(firetime, onReverseExitCallback, EventType.ReverseExit, false);
				}
			}
		}

		private void RefreshDisableState()
		{
			// Runs after every Do method, so the object goes inactive right after the matching
			// event; because disabled records the prior activeSelf, an object that was already
			// inactive is not reactivated by OnStop.
			if ((int)this.lastEventType == (int)this.deactive) {
				this.disabled = this.gameObject.activeSelf;
				UObjectHelper.SetActive(this.gameObject, false);
			}
		}

		#endregion Methods
	}
}
