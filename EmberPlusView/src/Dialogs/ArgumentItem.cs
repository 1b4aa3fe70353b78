/*
 * Holds one function argument's name, type code and type name plus the text the user typed for it.
 * Each change of that text is re-parsed against the type, so IsValueValid shows whether it
 * converts to a GlowValue.
 */
namespace EmberPlusView.Dialogs
{
	using System;
	using System.Globalization;
	using System.Linq.Expressions;
	using EmberLib.Glow;
	using renriTra.Advanced;
	using EmberPlusView.Aop;


	[NotifyPropertyChanged]
	public class ArgumentItem : NotifyPropertyChanged
	{
		public ArgumentItem(string name, int type, string typeName)
		{
			Name = name;
			Type = type;
			TypeName = typeName;

			// Because _value starts null, this assignment runs the setter and computes
			// IsValueValid for the empty text.
			Value = string.Empty;
		}


		public string Name { get; private set; }


		public int Type { get; private set; }


		public string TypeName { get; private set; }


		public string Value
		{
			get { return _value; }

			set
			{
				if (value == _value) return;

				_value = value;

				GlowValue glowValue;
				IsValueValid = GlowValue.TryParse(value, Type, CultureInfo.CurrentCulture, out glowValue);

				OnPropertyChanged("Value");
			}
		}


		public bool IsValueValid { get; private set; }


		internal static readonly string IsValueValidPropertyName = NameOf<ArgumentItem>.Member(o => o.IsValueValid);
		private string _value;
	}
}
