namespace EmberPlusView.Model
{
	/// <summary>
	/// Double dispatch over the element types; Element.Accept calls the overload of its own type.
	/// </summary>
	internal interface IElementVisitor<TState, TResult>
	{
		TResult Visit(Node element, TState state);

		TResult Visit(Parameter element, TState state);

		TResult Visit(Matrix element, TState state);

		TResult Visit(RootElement element, TState state);

		TResult Visit(Function element, TState state);
	}
}
