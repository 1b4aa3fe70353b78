using EmberLib.Glow;

namespace EmberPlusView.Model
{
	/// <summary>
	/// Hears every received parameter whose path starts with the base path the sink was
	/// registered under at the GlowEndPoint, whether or not the parameter is in the tree.
	/// </summary>
	internal interface IParameterUpdateSink
	{
		void NotifyParameter(int[] path, GlowParameterBase glow);
	}
}
