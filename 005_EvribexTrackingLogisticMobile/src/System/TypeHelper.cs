/*
 * Gets the member name from a lambda such as x => x.Name, returning the property or field name and
 * throwing a plain Exception when the body is not a member access.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace System
{
    public class TypeHelper
    {
        public static string InstancePropertyNameOf<THolderType, TPropertyType>(Expression<Func<THolderType, TPropertyType>> propertyLambda)
        {
            return GetPropertyName(propertyLambda.Body as MemberExpression);
        }

        private static string GetPropertyName(MemberExpression memberExpression)
        {
            if (memberExpression == null)
            {
                throw new Exception();
            }

            // Properties are checked first, then fields; any other member kind throws.
            var pi = memberExpression.Member as PropertyInfo;
            if (pi == null)
            {
                var fi = memberExpression.Member as FieldInfo;
                if (fi == null)
                {
                    throw new Exception();
                }

                return fi.Name;
            }

            return pi.Name;
        }
    }
}
