using System.Collections.Generic;

namespace EmberPlusView.Model
{
	/// <summary>
	/// The provider's answer to an invocation; Results is null when the function has no result
	/// or the answer carries none.
	/// </summary>
	internal class InvocationResult
	{
		public InvocationResult(int invocationId, bool success, IEnumerable<TupleItem> results)
		{
			InvocationId = invocationId;
			Success = success;
			Results = results;
		}

		public int InvocationId { get; private set; }

		public bool Success { get; private set; }

		public IEnumerable<TupleItem> Results { get; private set; }
	}
}
