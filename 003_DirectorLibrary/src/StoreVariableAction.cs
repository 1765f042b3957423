/*
 * A generic clip that copies one named variable's value into another through IValue<T2>. Play
 * saves the target's value and stop writes it back. Caching saves the target's prior value before
 * copying, and restoring puts that prior value back. Each stay copies again, so the target follows
 * later changes to the source.
 */
using CoreFoundation;
using CoreFoundation.Variables;
using UnityEngine;
using Director;

namespace DirectorLibrary
{
    public abstract class StoreVariableAction<T1, T2> : DirectorClip where T1 : NamedVariable, new()
    {
        protected override void OnPlay()
        {
            base.OnPlay();
            // The `as` cast gives null when T1 does not implement IValue<T2>, and reading Value on
            // the next line then throws NullReferenceException.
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
            IValue<T2> i_previous = variable as IValue<T2>;
            // The prior value must be read before the copy below overwrites it. Otherwise
            // restoring would put back the new value.
            reverseCache = i_previous.Value;
            IValue<T2> i_variable = variable as IValue<T2>;
            IValue<T2> i_value = value as IValue<T2>;
            i_variable.Value = i_value.Value;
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
            IValue<T2> i_variable = variable as IValue<T2>;
            IValue<T2> i_value = value as IValue<T2>;
            i_variable.Value = i_value.Value;
        }

        [SerializeField]
        [CustomNamedVariable(hide = true)]
        [DirectorRequiredField]
        private T1 variable = new T1();
        [SerializeField]
        [DirectorRequiredField]
        private T1 value = new T1();

        /// <summary>
        /// Both caches start at default(T2), for example 0 for int or null for string, until play
        /// or caching fills them.
        /// </summary>
        private T2 originCache = default(T2);
        private T2 reverseCache = default(T2);
    }
}
