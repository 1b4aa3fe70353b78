/*
 * Marker attribute for classes; it holds no data and its constructor does nothing.
 */
using System;

namespace EmberPlusView.Aop
{
	[AttributeUsage(AttributeTargets.Class)]
	class NotifyPropertyChangedAttribute : Attribute
	{
		public NotifyPropertyChangedAttribute()
		{
		}
	}
}
