/*
 * A message shown to the user, stamped with the local time of its creation and a kind, and
 * read-only from outside. Each private setter raises a change notification only when the new value
 * differs, so assigning an equal value stays silent.
 */
using System;

namespace EmberPlusView.Model
{
	[Aop.NotifyPropertyChanged]
	internal class UserNotification : renriTra.Advanced.NotifyPropertyChanged
	{
		private DateTime _time;
		private string _message;
		private UserNotificationKind _kind;

		public UserNotification(string message, UserNotificationKind kind)
		{
			Time = DateTime.Now;
			Message = message;
			Kind = kind;
		}

		public DateTime Time
		{
			get { return _time; }
			private set
			{
				if (!Equals(_time, value))
				{
					_time = value;
					OnPropertyChanged("Time");
				}
			}
		}

		public string Message
		{
			get { return _message; }
			private set
			{
				if (!Equals(_message, value))
				{
					_message = value;
					OnPropertyChanged("Message");
				}
			}
		}

		public UserNotificationKind Kind
		{
			get { return _kind; }
			private set
			{
				if (!Equals(_kind, value))
				{
					_kind = value;
					OnPropertyChanged("Kind");
				}
			}
		}
	}
}
