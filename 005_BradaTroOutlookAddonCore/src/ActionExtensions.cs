/*
 * Adapts delegates from one shape to another. It can wrap an Action so that it returns a fixed
 * value, drop a Func's result to make an Action, or add a parameter that is ignored. Each adapter
 * calls the wrapped delegate every time it is invoked, and a fixed result is captured once, when
 * the adapter is built.
 */
using System;

namespace BradaTro.Outlook.Addon.Core
{
	public static class ActionExtensions
	{
		public static Action Empty = () => { };

		/// <summary>
		/// The result is captured here, so Empty.ReturnTrue() gives a Func&lt;bool&gt; that does
		/// nothing and returns true on every call.
		/// </summary>
		public static Func<TResult> Return<TResult>(this Action action, TResult result)
			=> () =>
			{
				action();
				return result;
			};

		public static Func<T, TResult> Return<T, TResult>(this Action<T> action, TResult result)
			=> arg =>
			{
				action(arg);
				return result;
			};

		public static Func<bool> ReturnTrue(this Action action)
			=> action.Return(true);

		public static Func<T, bool> ReturnTrue<T>(this Action<T> action)
			=> action.Return(true);

		public static Func<T, TResult> ReturnDefault<T, TResult>(this Action<T> action)
			=> action.Return<T, TResult>(default(TResult));

		public static Func<T, object> ReturnNull<T>(this Action<T> action)
			=> action.ReturnDefault<T, object>();

		public static Action ToAction<TResult>(this Func<TResult> function)
			=> () => function();

		public static Action<T> AcceptParameter<T>(this Action action)
			=> arg => action();

		public static Func<T, TResult> AcceptParameter<T, TResult>(this Func<TResult> function)
			=> arg => function();
	}
}
