/*
 * Guards method arguments by throwing ArgumentException or ArgumentNullException, naming the
 * parameter from a lambda such as () => archivingEntries. The name is extracted only after a check
 * fails. If extraction fails, the name is left null rather than replacing the validation error.
 */
using System;
using System.Linq.Expressions;
using BradaTro.Web.Services.Base;

namespace BradaTro.Outlook.Addon.Core
{
	public static class ArgumentValidator
	{
		public static void CheckThat<T>(
			bool isArgumentValid,
			string errorMessage,
			Expression<Func<T>> parameterAccessExpression)
		{
			if (!isArgumentValid)
			{
				var parameterName = ExtractParameterNameSafe(parameterAccessExpression);
				throw new ArgumentException(errorMessage, parameterName);
			}
		}

		/// <summary>
		/// The message is built by the generator only on failure, so an interpolated message costs
		/// nothing when the argument is valid.
		/// </summary>
		public static void CheckThat<T>(
			bool isArgumentValid,
			Func<string> errorMessageGenerator,
			Expression<Func<T>> parameterAccessExpression)
		{
			if (!isArgumentValid)
			{
				var errorMessage = errorMessageGenerator();
				var parameterName = ExtractParameterNameSafe(parameterAccessExpression);
				throw new ArgumentException(errorMessage, parameterName);
			}
		}

		public static void CheckNotNull<T>(
			T parameterValue,
			Expression<Func<T>> parameterAccessExpression)
		{
			if (parameterValue == null)
			{
				var parameterName = ExtractParameterNameSafe(parameterAccessExpression);
				throw new ArgumentNullException(parameterName);
			}
		}

		/// <summary>
		/// Compiles and runs the expression to get the value, then reuses the same expression for
		/// the name; compilation happens on every call, even when the value is non-null.
		/// </summary>
		public static void CheckNotNull<T>(
			Expression<Func<T>>	parameterAccessExpression)
		{
			var parameterValueFunction = parameterAccessExpression.Compile();
			var parameterValue = parameterValueFunction();
			CheckNotNull(parameterValue, parameterAccessExpression);
		}

		private static string ExtractParameterNameSafe<T>(
			Expression<Func<T>> parameterAccessExpression)
		{
			// Any exception thrown by ReflectionHelper is swallowed, so the caller still receives
			// the intended argument exception.
			try
			{
				return ReflectionHelper.ExtractMemberName(parameterAccessExpression);
			}
			catch
			{
				return null;
			}
		}
	}
}
