/*
 * Modal text-entry dialog. The ValueText dependency property carries the edited string, and once
 * the dialog loads, the text box is fully selected and focused so typing replaces it. OK sets
 * DialogResult to true, which closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace EmberPlusView.Dialogs
{
	public partial class ValueDialog : Window
	{
		public static readonly DependencyProperty ValueTextProperty = DependencyProperty.Register(
			"ValueText",
			typeof (string),
			typeof (ValueDialog),
			new FrameworkPropertyMetadata((obj, e) =>
			{
			}));

		public ValueDialog()
		{
			InitializeComponent();

			Loaded += OnLoaded;
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			valueTextBox.SelectAll();
			valueTextBox.Focus();
		}

		public string ValueText
		{
			get { return (string) GetValue(ValueTextProperty); }
			set { SetValue(ValueTextProperty, value); }
		}

		private void okButton_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}
	}
}
