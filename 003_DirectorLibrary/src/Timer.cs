/*
 * Once triggered, calls action after time seconds through MonoBehaviour.Invoke. Further triggers
 * are ignored while the flag is set. With loop enabled the flag clears after each call, so the
 * next trigger schedules again. Play resets the flag and stop cancels any pending call.
 */
using UnityEngine;
using CoreFoundation.Variables;
using Director;
using UnityEngine.Events;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    [DirectorGraph("Misc/Timer", typeof(DirectorGlobalTrack))]
    public class Timer : DirectorAction
    {
        [SerializeField]
        private float time = 0;

        [SerializeField]
        private bool loop;

        [SerializeField]
        private UnityEvent action;

        private bool isRuning = false;

        protected override void OnPlay()
        {
            base.OnPlay();
            isRuning = false;
        }

        protected override void OnTrigger()
        {
            if(!isRuning)
            {
                isRuning = true;
                // Invoked by method name, so renaming Proc silently breaks the timer.
                Invoke("Proc", time);
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            CancelInvoke();
        }

        private void Proc()
        {
            if(action != null)
            {
                action.Invoke();
            }

            // Without loop the flag stays set, so later triggers do nothing until the next play.
            if(loop)
            {
                isRuning = false;
            }
        }
    }
}
