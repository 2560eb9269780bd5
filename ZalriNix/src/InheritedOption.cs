/*
 * Holds a value that is either set locally or read through a chain of parent options. Setting a
 * value that names inheritance, or equals the parent's current value, keeps the option inherited,
 * so later parent changes still show through.
 */
using System;

namespace ZalriNix
{
    public class InheritedOption<T>
    {
        /// <summary>
        /// Starts false, so an option built without a parent reads its own default until set.
        /// </summary>
        private bool mInherited = false;
        private InheritedOption<T> mInheritedParent = null;
        private T mValue;

        public bool Inherited
        {
            get
            {
                return mInherited;
            }
        }

        public T Value
        {
            get
            {
                return GetInheritedValue();
            }
            set
            {
                SetInheritedValue(value);
            }
        }

        public InheritedOption(InheritedOption<T> inheritedParent)
        {
            if (inheritedParent != null)
            {
                mInheritedParent = inheritedParent;
                mInherited = true;
            }

        }

        private T GetInheritedValue()
        {
            if (mInherited)
            {
                if (mInheritedParent == null)
                {
                    throw new Exception("Invalid Value - Value has not been set");
                }
                else
                {
                    // Recurses up the chain, since a parent may itself be inherited.
                    return mInheritedParent.Value;
                }
            }
            else
            {
                return mValue;
            }

        }
        private void SetInheritedValue(T value)
        {
            // Set first so the comparison below reads the parent's value, not the stale local one.
            mInherited = true;
            if (mInheritedParent != null)
            {
                // The case-insensitive match means "inherit" or "INHERITED" also keep the option
                // inherited.
                if (string.Compare(Convert.ToString(value), "Inherit", true) == 0 || string.Compare(Convert.ToString(value), "Inherited", true) == 0)
                {
                    return;
                }
                else if (string.Compare(Convert.ToString(value), Convert.ToString(GetInheritedValue()), true) == 0)
                {
                    return;
                }
            }

            mValue = value;
            mInherited = false;
        }

        public void ReInheritValue()
        {
            if (mInheritedParent != null)
            {
                mInherited = true;
                // Clears the local value so none lingers once reads go back to the parent.
                mValue = default(T);
            }
        }
    }

    
}
