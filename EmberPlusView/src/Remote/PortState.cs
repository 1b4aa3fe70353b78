namespace EmberPlusView.Remote
{
	/// <summary>
	/// The life of a Port's connection: Connecting until the socket is up, ProtocolProbing until
	/// the first valid package arrives, then Connected (or Idle while the user pauses it).
	/// </summary>
	enum PortState
	{
		Closed,
		Connecting,
		ProtocolProbing,
		Connected,
		Idle,
		Error,
	}
}
