using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace BradaTro.Outlook.Addon.Core
{
    /// <summary>
    /// Provides the ability to extract meta information from expressions and statement lambdas.
    /// </summary>
    public static class ReflectionHelper
    {

        /// <summary>
        /// Extracts the member expression from the specified member access expression.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="memberAccessExpression">The member access expression from which to retrieve the member expression.</param>
        /// <returns>A member expression.</returns>
        /// <exception cref="ArgumentException">The lambda expression does not have a body -or- The body of the lambda expression is not a member access expression.</exception>
        private static MemberExpression ExtractMemberExpression<T>(Expression<Func<T>> memberAccessExpression)
        {
            // Shared validation for all extractors: a null expression, a missing body or a body
            // that is not a member access throws.
            if (memberAccessExpression == null)
            {
                throw new ArgumentNullException("memberAccessExpression");
            }
            if (memberAccessExpression.Body == null)
            {
                throw new ArgumentException("The lambda expression does not have a body.", "memberAccessExpression");
            }
            // A body wrapped in a conversion, such as a value type boxed to object, is not a
            // MemberExpression and is rejected.
            MemberExpression memberExpression = memberAccessExpression.Body as MemberExpression;
            if (memberExpression == null)
            {
                throw new ArgumentException("The body of the lambda expression is not a member access expression.", "memberAccessExpression");
            }
            return memberExpression;
        }

        /// <summary>
        /// Extracts the member information from the specified member access expression.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="memberAccessExpression">An expression that accesses a member of an object.</param>
        /// <returns>A member info of an object.</returns>
        /// <exception cref="ArgumentException">The lambda expression does not have a body -or- The body of the lambda expression is not a member access expression.</exception>
        private static MemberInfo ExtractMemberInfo<T>(Expression<Func<T>> memberAccessExpression)
        {
            MemberExpression memberExpression = ExtractMemberExpression(memberAccessExpression);
            MemberInfo memberInfo = memberExpression.Member;
            if (memberInfo == null)
            {
                throw new ArgumentException("The member access expression does not access a member.", "memberAccessExpression");
            }
            return memberInfo;
        }

        /// <summary>
        /// Extracts the field information from the specified field access expression.
        /// </summary>
        /// <typeparam name="T">Type of the field.</typeparam>
        /// <param name="fieldAccessExpression">An expression that accesses a field of an object.</param>
        /// <returns>A field info of an object.</returns>
        /// <exception cref="ArgumentException">The member access expression does not access a field.</exception>
        internal static FieldInfo ExtractFieldInfo<T>(Expression<Func<T>> fieldAccessExpression)
        {
            MemberInfo memberInfo = ExtractMemberInfo(fieldAccessExpression);
            FieldInfo fieldInfo = memberInfo as FieldInfo;
            // Rejects expressions that access a property rather than a field.
            ArgumentValidator.CheckThat(fieldInfo != null, "The member access expression does not access a field.", () => fieldAccessExpression);
            return fieldInfo;
        }

        /// <summary>
        /// Extracts the property information from the specified property access expression.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="propertyAccessExpression">An expression that accesses a property of an object.</param>
        /// <returns>A property info of an object.</returns>
        /// <exception cref="ArgumentException">The member access expression does not access a property.</exception>
        internal static PropertyInfo ExtractPropertyInfo<T>(Expression<Func<T>> propertyAccessExpression)
        {
            MemberInfo memberInfo = ExtractMemberInfo(propertyAccessExpression);
            PropertyInfo fieldInfo = memberInfo as PropertyInfo;
            // Rejects expressions that access a field rather than a property.
            ArgumentValidator.CheckThat(fieldInfo != null, "The member access expression does not access a property.", () => propertyAccessExpression);
            return fieldInfo;
        }

        /// <summary>
        /// Extracts the member name from the specified member access expression.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="memberAccessExpression">An expression that accesses a member of an object.</param>
        /// <returns>A member name of an object.</returns>
        internal static string ExtractMemberName<T>(Expression<Func<T>> memberAccessExpression)
        {
            // Accepts any member kind, field or property, unlike the field- and property-specific
            // variants.
            MemberInfo memberInfo = ExtractMemberInfo(memberAccessExpression);
            return memberInfo.Name;
        }

        /// <summary>
        /// Extracts the field name from the specified field access expression.
        /// </summary>
        /// <typeparam name="T">Type of the field.</typeparam>
        /// <param name="fieldAccessExpression">An expression that accesses a field of an object.</param>
        /// <returns>A field name of an object.</returns>
        internal static string ExtractFieldName<T>(Expression<Func<T>> fieldAccessExpression)
        {
            FieldInfo fieldInfo = ExtractFieldInfo(fieldAccessExpression);
            return fieldInfo.Name;
        }

        /// <summary>
        /// Extracts the property name from the specified field access expression.
        /// </summary>
        /// <typeparam name="T">Type of the property.</typeparam>
        /// <param name="propertyAccessExpression">An expression that accesses a property of an object.</param>
        /// <returns>A property name of an object.</returns>
        internal static string ExtractPropertyName<T>(Expression<Func<T>> propertyAccessExpression)
        {
            PropertyInfo fieldInfo = ExtractPropertyInfo(propertyAccessExpression);
            return fieldInfo.Name;
        }
    }
}
