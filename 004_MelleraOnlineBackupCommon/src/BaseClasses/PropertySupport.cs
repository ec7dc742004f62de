/*
 * Returns the name of an instance property from a lambda such as () => IsBusy, which gives
 * "IsBusy". It throws ArgumentNullException for a null expression and ArgumentException when the
 * body is not a member access, the member is not a property, or the property is static.
 */
using System;
using System.Linq.Expressions;

namespace Mellera.OnlineBackup.Common.BaseClasses
{
	public static class PropertySupport
	{
		public static string ExtractPropertyName<T>(Expression<Func<T>> propertyExpression)
		{
			if (propertyExpression == null)
				throw new ArgumentNullException("propertyExpression");

			var memberExpression = propertyExpression.Body as MemberExpression;
			if (memberExpression == null)
				throw new ArgumentException("No such members", "propertyExpression");

			var property = memberExpression.Member as System.Reflection.PropertyInfo;
			if (property == null)
				throw new ArgumentException("No such property", "propertyExpression");

			// Passing true also finds non-public getters, so properties with a private get are
			// accepted.
			var getMethod = property.GetGetMethod(true);
			if (getMethod.IsStatic)
				throw new ArgumentException("Not static", "propertyExpression");

			return memberExpression.Member.Name;

		}
	}
}
