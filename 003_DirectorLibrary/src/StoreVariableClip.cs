/*
 * A generic clip that drives a named variable across the clip's length. Each stay turns the clip's
 * elapsed time into a fraction of Duration and writes value.GetValue(fraction) into the target.
 * Play and stop save and restore the original value. Caching and restoring save and restore the
 * value from before caching, and caching writes nothing.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using UnityEngine;
using Director;

namespace DirectorLibrary
{
    /// <summary>
    /// T1 must implement IScalableValue&lt;T2&gt; so that value can be sampled by a fraction.
    /// </summary>
    public abstract class StoreVariableClip<T1, T2> : DirectorClip where T1 : NamedVariable, IScalableValue<T2>, new()
    {
        protected override void OnPlay()
        {
            base.OnPlay();
            IValue<T2> i_variable = variable as IValue<T2>;
            originCache = i_variable.Value;
        }

        protected override void OnStop()
        {
            IValue<T2> i_variable = variable as IValue<T2>;
            i_variable.Value = originCache;
            base.OnStop();
        }

        protected override void OnCaching()
        {
            base.OnCaching();
            IValue<T2> i_variable = variable as IValue<T2>;
            reverseCache = i_variable.Value;
        }

        protected override void OnRestoring()
        {
            IValue<T2> i_variable = variable as IValue<T2>;
            i_variable.Value = reverseCache;
            base.OnRestoring();
        }

        protected override void OnStay(float selfTime)
        {
            base.OnStay(selfTime);
            // Example: a selfTime of 0.5 with a Duration of 2 gives 0.25. What GetValue returns
            // for that fraction depends on T1.
            float i_percent = selfTime / this.Duration;
            IValue<T2> i_variable = variable as IValue<T2>;
            IScalableValue<T2> i_value = value as IScalableValue<T2>;
            i_variable.Value = i_value.GetValue(i_percent);
        }

        [SerializeField]
        [CustomNamedVariable(hide = true)]
        private T1 variable = new T1();
        [SerializeField]
        private T1 value = new T1();

        private T2 originCache = default(T2);
        private T2 reverseCache = default(T2);
    }
}
