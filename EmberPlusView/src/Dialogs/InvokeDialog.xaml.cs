/*
 * Dialog that collects text values for a function's arguments. Each description becomes an
 * ArgumentItem, and the read-only Arguments dependency property holds those items. Its change
 * callback subscribes to every item, so okButton is enabled only while all of them parse. After
 * the dialog closes with a true result, GetArgumentValues converts the texts into GlowValue
 * objects in argument order.
 */
namespace EmberPlusView.Dialogs
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Globalization;
	using System.Linq;
	using System.Windows;
	using EmberLib.Glow;
	using EmberPlusView.Model;

	public partial class InvokeDialog : Window
	{
		internal InvokeDialog(IEnumerable<TupleItemDescription> arguments)
		{
			// Must come first: the Arguments callback reads okButton, which exists only after the
			// XAML is loaded.
			InitializeComponent();
			// Select is lazy, and the ObservableCollection constructor enumerates it once, so each
			// description yields exactly one ArgumentItem.
			var argumentItems = arguments.Select(argument => new ArgumentItem(argument.Name, argument.Type, argument.TypeName));
			// Setting Arguments runs the registered change callback, which hooks item
			// notifications and sets the initial okButton state.
			Arguments = new ObservableCollection<ArgumentItem>(argumentItems);
		}


		public IEnumerable<ArgumentItem> Arguments
		{
			get { return (IEnumerable<ArgumentItem>) GetValue(ArgumentsProperty); }

			private set { SetValue(ArgumentsPropertyKey, value); }
		}


		/// <summary>
		/// Parses each item's text again with the current culture. An item that does not parse
		/// yields a null entry, so the array length always equals the number of arguments.
		/// </summary>
		public GlowValue[] GetArgumentValues()
		{
			Func<ArgumentItem, GlowValue> getArgumentValue = item =>
			{
				GlowValue value;
				return GlowValue.TryParse(item.Value, item.Type, CultureInfo.CurrentCulture, out value)
				       ? value
				       : null;
			};

			return Arguments.Select(item => getArgumentValue(item)).ToArray();
		}


		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes the modal dialog and makes ShowDialog return true.
			DialogResult = true;
		}


		private void ArgumentItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Other notifications, such as Value, are ignored. The button state is recomputed over
			// all items, not just the sender.
			if (e.PropertyName == ArgumentItem.IsValueValidPropertyName) okButton.IsEnabled = ValidateArgumentItems();
		}


		/// <summary>
		/// Returns false at the first invalid item. A null or empty Arguments counts as valid, so a
		/// function without arguments can be confirmed at once.
		/// </summary>
		private bool ValidateArgumentItems()
		{
			if (Arguments != null)
				foreach (var item in Arguments)
					if (!item.IsValueValid)
						return false;

			return true;
		}


		/// <summary>
		/// Registered read-only, so only this class can replace the collection through the key. The
		/// callback casts the sender to InvokeDialog, attaches ArgumentItem_PropertyChanged to the
		/// items and refreshes okButton.IsEnabled from their validity.
		/// </summary>
		private static readonly DependencyPropertyKey ArgumentsPropertyKey = DependencyProperty.RegisterReadOnly("Arguments",
		                                                                                                          typeof (
			                                                                                                          IEnumerable
			                                                                                                          <
			                                                                                                          ArgumentItem
				                                                                                                          >),
		                                                                                                          typeof (
			                                                                                                          InvokeDialog
			                                                                                                          ),
		                                                                                                          new FrameworkPropertyMetadata
			                                                                                                          (null, (obj, e) =>
			                                                                                                          {
				                                                                                                          var _this = (InvokeDialog) obj;

				                                                                                                          var oldItems = e.NewValue as IEnumerable<ArgumentItem>;
				                                                                                                          var newItems = e.NewValue as IEnumerable<ArgumentItem>;


				                                                                                                          if (oldItems != null)
					                                                                                                          foreach (var item in oldItems)
						                                                                                                          item.PropertyChanged -= _this.ArgumentItem_PropertyChanged;


				                                                                                                          if (newItems != null)
				                                                                                                          {
					                                                                                                          foreach (var item in oldItems)
						                                                                                                          item.PropertyChanged += _this.ArgumentItem_PropertyChanged;

					                                                                                                          _this.okButton.IsEnabled = _this.ValidateArgumentItems();
				                                                                                                          }
			                                                                                                          }));

		/// <summary>
		/// Public identifier used by bindings and by the Arguments getter; writes must go through
		/// ArgumentsPropertyKey.
		/// </summary>
		public static readonly DependencyProperty ArgumentsProperty = ArgumentsPropertyKey.DependencyProperty;
	}
}
