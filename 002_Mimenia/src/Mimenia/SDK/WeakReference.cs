/*
 * Wraps a weak reference so callers can read the target as T, test whether it is still alive, and
 * compare wrappers by the objects they reach. Implicit conversions run both ways between T and the
 * wrapper. The true and false operators let a wrapper serve as a condition, which succeeds only
 * while its target is reachable.
 */
using System;
using JetBrains.Annotations;

namespace Mimenia.SDK
{
    /// <summary>
    /// Weak reference pointer wrapper to the type T.
    /// Unlike System.WeakReference<T>, this wrapper also supports comparison to null
    /// </summary>
    /// <typeparam name="T">A target object type (class), shouldn't be inherited from Object (UnityEngine.Object).</typeparam>
    public class WeakReference<T> : WeakReference where T : class
    {
        public WeakReference(T _value) : base(_value) { }

        [CanBeNull]
        public T Get()
        {
            return Target as T;
        }

        public bool Exists()
        {
            return this.Get() != null;
        }

        [CanBeNull]
        public static T Get([CanBeNull] WeakReference<T> _ref)
        {
            // The cast to object forces a plain reference check; the overloaded == below would
            // call Get(null) again and recurse.
            if ((object)_ref == null) { return null; }
            return _ref.Get();
        }

        public static bool Exists([CanBeNull] WeakReference<T> _ref)
        {
            return Get(_ref) != null;
        }

        public void Set(T _value)
        {
            this.Target = _value;
        }

        /// Default comparison
        public override bool Equals(object obj) { return this == obj; }
        /// <summary>
        /// The hash follows the live target, so it turns into -1 once the target is collected.
        /// </summary>
        public override int  GetHashCode()      { T value = this.Get(); return (value != null) ? value.GetHashCode() : -1; }


        //--------------------------------------------------------------
        // Operators overloading
        //--------------------------------------------------------------

        // -- ASSIGNMENT to T:

        public static implicit operator T(WeakReference<T> _ref) { return _ref.Get(); }
        /// <summary>
        /// Each conversion from T allocates a new wrapper, so two conversions of one object are
        /// distinct references that still compare equal through the == overload.
        /// </summary>
        public static implicit operator WeakReference<T>(T _value) { return new WeakReference<T>(_value); }

        // -- COMPARISON to T types:

        public static bool operator ==(WeakReference<T> f1, System.Object f2)
        {
            if (ReferenceEquals(f1, f2)) { return true; }
            // Against any object that is not a wrapper, including a raw T, the result is true only
            // for the same reference.
            if (f2 is WeakReference<T>)
            {
                return f1 == (WeakReference<T>)f2;
            }
            return false;
        }
        public static bool operator !=(WeakReference<T> f1, System.Object f2) { return !(f1 == f2); }

        public static bool operator ==(System.Object f1, WeakReference<T> f2) { return (f2 == f1); }
        public static bool operator !=(System.Object f1, WeakReference<T> f2) { return (f2 != f1); }


        // -- COMPARISON to WeakReference<T>:

        public static bool operator ==(WeakReference<T> f1, WeakReference<T> f2)
        {
            if (ReferenceEquals(f1, f2)) { return true; }
            // A null literal picks this overload, so w == null is true once w's target has been
            // collected, even though w itself exists.
            return (Get(f1) == Get(f2));
        }

        public static bool operator !=(WeakReference<T> f1, WeakReference<T> f2) {return !(f1 == f2);}

        public static bool operator true(WeakReference<T> _ref)  {
            return Exists(_ref); }
        public static bool operator false(WeakReference<T> _ref) {
            return !Exists(_ref); }
    }
}
