using System.Collections.Generic;

namespace EmberPlusView.Model
{
	/// <summary>
	/// One call of a function sent to the provider; InvocationResult stays null until the
	/// provider's answer with the same id arrives.
	/// </summary>
	[Aop.NotifyPropertyChanged]
	internal class Invocation : renriTra.Advanced.NotifyPropertyChanged
	{
		public Invocation(Function function, int invocationId, IEnumerable<TupleItem> arguments)
		{
			Function = function;
			InvocationId = invocationId;
			Arguments = arguments;
		}

		public Function Function { get; private set; }

		public int InvocationId { get; private set; }

		public IEnumerable<TupleItem> Arguments { get; private set; }

		public InvocationResult InvocationResult { get; set; }
	}
}
