/*
 * Wraps a bindable value with a validity flag that separates edited-but-unapplied values from
 * applied ones. Setting Val while valid first invalidates it when invalidOnSet is true and passes
 * the new value to setFunc. It then stores the value and tells each dependent to re-query
 * IsCtrlEnabled. Validate and Invalidate flip the flag and call every Disables delegate. LinkValid
 * chains a boolean parent to a child, so the child is enabled only while the parent's condition
 * holds.
 */
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Thorlabs.Device.Plugin.Model
{
    public class ValidatedVar<T> : BindableBase
    {
        public List<SetBoolDelegate> Disables = new List<SetBoolDelegate>();
        public List<Action<String>> Dependents = new List<Action<String>>();
        public List<Func<bool>> Dependencies = new List<Func<bool>>();

        public bool IsCtrlEnabled
        {
            get
            {
                // All over an empty list is true, so with no dependencies the result is just the
                // valid flag.
                isCtrlEnabled = Dependencies.All(x => x.Invoke());
                return isCtrlEnabled && valid;
            }
        }

        public static void LinkValid<Y> (ValidatedVar<bool> parent, ValidatedVar<Y> child, Func<bool> dependency = null)
        {
            parent.Dependents.Add(child.OnPropertyChanged);
            if (dependency != null)
            {
                child.Dependencies.Add(dependency);
            }
            else
            {
                child.Dependencies.Add(() => parent.Val && parent.Valid);
            }
        }

        private bool invalidOnSet;
        public SetDelegate<T> setFunc;
        private bool isCtrlEnabled = false;

        public T Val
        {
            get
            {
                return val;
            }
            set
            {
                // setFunc runs only while the value is valid, and after Invalidate, so a second
                // edit before Validate is stored and announced but not passed to setFunc.
                if (valid)
                {
                    if (invalidOnSet)
                    {
                        Invalidate();
                    }
                    if (setFunc != null)
                    {
                        setFunc.Invoke(value);
                    }
                }

                SetProperty(ref val, value);

                foreach (var i in Dependents)
                {
                    i.Invoke(nameof(IsCtrlEnabled));
                }
            }
        }

        private T val;

        // Normally True but sets to false when someone modified Val But hasn't pressed the set button
        private bool valid = true;
        public bool Valid
        {
            get
            {
                return valid;
            }
            set
            {
                SetProperty(ref valid, value);
                OnPropertyChanged(nameof(IsCtrlEnabled));
                foreach (var i in Dependents)
                {
                    i.Invoke(nameof(IsCtrlEnabled));
                }
            }
        }

        public ValidatedVar(bool invalid_on_set = true, SetDelegate<T> set_func = null)
        {
            invalidOnSet = invalid_on_set;
            setFunc = set_func;
        }

        public void Invalidate()
        {
            Valid = false;

            foreach (var i in Disables)
            {
                i.Invoke(false);
            }
        }

        public void Validate()
        {
            Valid = true;

            foreach (var i in Disables)
            {
                i.Invoke(true);
            }
        }

        /// <summary>
        /// Stores and announces a value without invalidating it or calling setFunc, and raises a
        /// change for Val even when the value is unchanged, unlike Prism's SetProperty.
        /// </summary>
        public void SetDiscrete(T set_val)
        {
            val = set_val;
            OnPropertyChanged(nameof(Val));
            
            foreach (var i in Dependents)
            {
                i.Invoke(nameof(IsCtrlEnabled));
            }
        }
    }
}
