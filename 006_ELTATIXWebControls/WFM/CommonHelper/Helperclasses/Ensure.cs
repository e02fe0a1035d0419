/*
 * Guard methods that throw on bad input and otherwise return. The Argument checks throw argument
 * exceptions that name the parameter, while NotNull and MustExist throw InvalidOperationException
 * for a missing state.
 */
using System;

namespace WFM.CommonHelper.Helperclasses
{
    /// <summary>Argument and state checks.</summary>
    public static class Ensure
    {
        public static void ArgumentNotNull(string name, object value)
        {
            if (value == null) throw new ArgumentNullException(name);
        }

        public static void ArgumentNotEmpty(string name, string value)
        {
            // Both null and "" are rejected; a whitespace-only string passes.
            if (string.IsNullOrEmpty(value)) throw new ArgumentException("Value must not be empty.", name);
        }

        public static void NotNull(string name, object value)
        {
            if (value == null) throw new InvalidOperationException(name + " must not be null.");
        }

        /// <summary>Returns the value, which must exist (e.g. a resolved service).</summary>
        public static T MustExist<T>(string name, T value) where T : class
        {
            // MustExist returns the same reference, so a call can check a value and assign it in
            // one expression.
            if (value == null) throw new InvalidOperationException(name + " does not exist.");
            return value;
        }
    }
}
