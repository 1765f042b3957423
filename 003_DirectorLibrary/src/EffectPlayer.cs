/*
 * A director player that can live in an object pool. Clone makes a new instance of the whole
 * GameObject. OnBuilded stores a recycler callback and turns off autoplay. OnUsed refreshes the
 * player, activates it and starts playback. When playback finishes, the player hands itself to
 * that callback, and OnRecycled stops it and deactivates it.
 */
using UnityEngine;
using CoreFoundation;
using CoreFoundation.Helpers;
using Director;

namespace DirectorLibrary
{
    [AddComponentMenu("")]
    public class EffectPlayer : DirectorPlayer, IPoolObject, ICacheObject
    {
        public IPoolObject Clone()
        {
            GameObject i_clone_object = GameObject.Instantiate(this.gameObject);
            return i_clone_object.GetComponent<EffectPlayer>();
        }

        public void OnBuilded(SpawnerRecycler recycler)
        {
            this.recycler = recycler;
            // With autoplay off, playback here starts only from the explicit Play call in OnUsed.
            this.AutoPlay = false;
        }

        bool IPoolObject.OnDestroying()
        {
            this.Stop();
            return true;
        }

        public void OnRecycled()
        {
            this.Stop();
            UObjectHelper.SetActive(gameObject, false);
        }

        public void OnSpawned()
        {
            return;
        }

        public void OnUsed(params object[] arguments)
        {
            this.Refresh();
            UObjectHelper.SetActive(gameObject, true);
            this.Play();
        }

        protected override void OnFinished()
        {
            base.OnFinished();
            // recycler stays null until OnBuilded runs, so a player not built through a spawner
            // just finishes.
            if(recycler != null)
                recycler(this);
        }

        public bool IsCache()
        {
            // Any stop method except Destroy marks the player as cacheable.
            return this.StopMethod != DirectorStopMethod.Destroy;
        }

        private SpawnerRecycler recycler = null;
    }
}
