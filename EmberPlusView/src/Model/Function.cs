using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EmberLib.Glow;

namespace EmberPlusView.Model
{
	/// <summary>
	/// Observable model of a received function: the descriptions of its arguments and result, and
	/// the invocations sent to it.
	/// </summary>
	[Aop.NotifyPropertyChanged]
	internal class Function : Element
	{
		readonly ObservableCollection<Invocation> _invocations = new ObservableCollection<Invocation>();

		public Function(GlowEndPoint endPoint, Element parent, GlowFunctionBase glow, int number)
			: base(endPoint, parent)
		{
			Number = number;
			Update(glow);
		}

		/// <summary>
		/// Null until a message carries the function's arguments.
		/// </summary>
		public IEnumerable<TupleItemDescription> Arguments { get; private set; }

		public IEnumerable<TupleItemDescription> Result { get; private set; }

		[renriTra.Advanced.IsDependentOn("Arguments")]
		public bool HasArguments { get { return Arguments != null && Arguments.Any(); } }

		[renriTra.Advanced.IsDependentOn("Result")]
		public bool HasResult { get { return Result != null && Result.Any(); } }

		public IEnumerable<Invocation> Invocations { get { return _invocations; } }

		public Invocation AddInvocation(int invocationId, IEnumerable<TupleItem> arguments)
		{
			var invocation = new Invocation(this, invocationId, arguments);
			_invocations.Add(invocation);
			return invocation;
		}

		/// <summary>
		/// Applies a message to this function; absent fields leave current values as they are.
		/// </summary>
		public void Update(GlowFunctionBase glow)
		{
			var identifier = glow.Identifier;
			var description = glow.Description;
			var arguments = glow.TypedArguments;
			var result = glow.TypedResult;

			if (identifier != null)
			{
				Identifier = identifier;
			}
			if (description != null)
			{
				Description = description;
			}
			if (arguments != null)
			{
				Arguments = arguments.Select(item => new TupleItemDescription(item.Name, item.Type)).ToArray();
			}
			if (result != null)
			{
				Result = result.Select(item => new TupleItemDescription(item.Name, item.Type)).ToArray();
			}
		}

		public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
		{
			return visitor.Visit(this, state);
		}
	}
}
