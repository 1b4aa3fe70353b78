/*
 * Gives the name of a member of T from a lambda that reads it, such as
 * NameOf<Port>.Member(t => t.State), so that the name follows renames of the member.
 */
using System;
using System.Linq.Expressions;

namespace renriTra.Advanced
{
    public static class NameOf<T>
    {
        public static string Member(Expression<Func<T, object>> expression)
        {
            var body = expression.Body;

            // A member of value type is boxed to object, which wraps the access in a conversion.
            var conversion = body as UnaryExpression;
            if (conversion != null && conversion.NodeType == ExpressionType.Convert)
            {
                body = conversion.Operand;
            }

            return ((MemberExpression)body).Member.Name;
        }
    }
}
