using System;

namespace Calteto.Blazor.Tools
{
    /// <summary>
    /// Convenience - help with reference comparisons
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Are obj and another equal by default equality
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public static bool DefaultEquals(this object obj, object? other)
        {
            // Uses the static Equals, so it calls the type's override and copes with a null other.
            return object.Equals(obj, other);
        }
        /// <summary>
        /// Returns true if the given object and another object are the same reference.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="other"></param>
        /// <returns></returns>
        public static bool RefEquals(this object obj, object? other)
        {
            // True only for the same instance, even if the type overrides Equals.
            return object.ReferenceEquals(obj, other);
        }
    }
}
