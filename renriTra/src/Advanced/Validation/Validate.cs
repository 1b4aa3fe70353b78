/*
 * Argument checks written as a chain: Validate.Begin().IsNotNull(value, () => value).End(). Each
 * check throws as soon as it fails, naming the argument from the lambda that reads it.
 */
using System;
using System.Linq.Expressions;

namespace renriTra.Advanced.Validation
{
    public static class Validate
    {
        public static Validator Begin()
        {
            return new Validator();
        }
    }

    public sealed class Validator
    {
        internal Validator()
        {
        }

        /// <summary>
        /// Throws ArgumentNullException with the name of the variable that <paramref name="name"/>
        /// reads when <paramref name="value"/> is null.
        /// </summary>
        public Validator IsNotNull<T>(T value, Expression<Func<T>> name)
        {
            if (value == null)
            {
                // The lambda reads a captured variable, so its body is a member access whose
                // member carries the variable's name.
                Tools.ThrowIfNull(value, ((MemberExpression)name.Body).Member.Name);
            }

            return this;
        }

        /// <summary>
        /// Ends the chain; every check has already thrown if it failed.
        /// </summary>
        public void End()
        {
        }
    }
}
