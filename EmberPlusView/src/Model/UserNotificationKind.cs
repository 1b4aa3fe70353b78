namespace EmberPlusView.Model
{
	/// <summary>
	/// How serious a message reported to the user is.
	/// </summary>
	internal enum UserNotificationKind
	{
		Warning,
		Error,
	}
}
