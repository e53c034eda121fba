using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Mimenia.SDK
{
	public static class Delegates
	{
		// A handler of _event's own delegate type that ignores its arguments and runs _action.
		public static Delegate Make(EventInfo _event, Action _action)
		{
			var type = _event.EventHandlerType;
			var invoke = type.GetMethod("Invoke");
			var parameters = Array.ConvertAll(invoke.GetParameters(), _p => Expression.Parameter(_p.ParameterType, _p.Name));

			Expression body = Expression.Invoke(Expression.Constant(_action));
			if (invoke.ReturnType != typeof(void))
				body = Expression.Block(body, Expression.Default(invoke.ReturnType));

			return Expression.Lambda(type, body, parameters).Compile();
		}
	}
}
