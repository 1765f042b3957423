/*
 * Runs one of five NGetter fields at each clip event: enter, stay, exit, reverse enter and reverse
 * exit. Each handler calls the base method first and then Invoke on the matching getter.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using Director;
using UnityEngine;

namespace DirectorLibrary.Variable
{
    [AddComponentMenu("")]
    [DirectorGraph("Variable/Store Value", typeof(DirectorGlobalTrack))]
    public class StoreValue : DirectorClip
    {
        protected override void OnEnter()
        {
            base.OnEnter();
            enter.Invoke();
        }

        /// <summary>
        /// The stay getter runs on every OnStay call, not once per clip.
        /// </summary>
        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);
            stay.Invoke();
        }

        protected override void OnExit()
        {
            base.OnExit();
            exit.Invoke();
        }

        protected override void OnReverseEnter()
        {
            base.OnReverseEnter();
            reverseEnter.Invoke();
        }

        protected override void OnReverseExit()
        {
            base.OnReverseExit();
            reverseExit.Invoke();
        }

        /// <summary>
        /// Every getter is created with Enable set to false. What Invoke does while a getter is
        /// disabled is up to NGetter.
        /// </summary>
        [SerializeField]
        private NGetter enter = new NGetter() { Enable = false }; 
        [SerializeField]
        private NGetter stay = new NGetter() { Enable = false };
        [SerializeField]
        private NGetter exit = new NGetter() { Enable = false };
        [SerializeField]
        private NGetter reverseEnter = new NGetter() { Enable = false };
        [SerializeField]
        private NGetter reverseExit = new NGetter() { Enable = false };
    }
}
