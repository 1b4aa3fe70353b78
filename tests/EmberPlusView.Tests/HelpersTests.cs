/*
 * Tests small helpers from the dialogs namespace. The array extensions Append, Prepend and
 * StartsWith are checked with literal arrays. VolatileSettings.FromCommandLine is checked with
 * sample argument lists. ArgumentItem is checked for how its validity follows the value typed for
 * its parameter type, and for the order in which it notifies.
 */
using System.Collections.Generic;
using EmberLib.Glow;
using EmberPlusView.Dialogs;
using Xunit;

namespace EmberPlusView.Tests
{
	public class HelpersTests
	{
		[Fact]
		public void AppendAndPrependReturnNewArrays()
		{
			var array = new[] { 2, 3 };

			// Append takes either loose items or a list, and so does Prepend; the last assertion
			// shows that the source array is left as { 2, 3 }.
			Assert.Equal(new[] { 2, 3, 4, 5 }, array.Append(4, 5));
			Assert.Equal(new[] { 2, 3, 4 }, array.Append(new List<int> { 4 }));
			Assert.Equal(new[] { 1, 2, 3 }, array.Prepend(1));
			Assert.Equal(new[] { 0, 1, 2, 3 }, array.Prepend(new List<int> { 0, 1 }));
			Assert.Equal(new[] { 2, 3 }, array);
		}

		[Fact]
		public void StartsWithIsAPrefixTest()
		{
			var array = new[] { 1, 3, 2 };

			// An empty prefix matches any array, and a prefix longer than the array never matches.
			Assert.True(array.StartsWith(new int[0]));
			Assert.True(array.StartsWith(new[] { 1, 3 }));
			Assert.False(array.StartsWith(new[] { 1, 2 }));
			Assert.False(array.StartsWith(new[] { 1, 3, 2, 4 }));
		}

		[Fact]
		public void OnlyTheNoConsoleOptionTurnsASwitchOff()
		{
			// A bare "noconsole" without a switch sign, "-verbose" and a file name leave all three
			// switches on.
			var settings = VolatileSettings.FromCommandLine(new[] { "noconsole", "-verbose", "file.xml" });
			Assert.True(settings.IsConsoleLogEnabled);
			Assert.True(settings.IsXmlConsoleOutputEnabled);
			Assert.True(settings.IsGlowXmlOutputEnabled);

			// A dash, a slash or a double dash, in any letter case, all turn the console log off.
			foreach (var option in new[] { "-noconsole", "/NoConsole", "--NOCONSOLE" })
			{
				settings = VolatileSettings.FromCommandLine(new[] { option });
				Assert.False(settings.IsConsoleLogEnabled);
				// Turning the console log off leaves XML console output on.
				Assert.True(settings.IsXmlConsoleOutputEnabled);
			}
		}

		/// <summary>
		/// IsValueValid is a plain auto-property: it notifies only when the weaver has run, and the
		/// invoke dialog's OK button listens for it.
		/// </summary>
		[Fact]
		public void ArgumentValidityFollowsItsTypeAndIsNotified()
		{
			var item = new ArgumentItem("gain", GlowParameterType.Integer, "integer");
			Assert.False(item.IsValueValid);

			var changes = new List<string>();
			item.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

			item.Value = "42";
			Assert.True(item.IsValueValid);
			// The validity notification comes before the value notification, so a listener on
			// either one already sees the new validity.
			Assert.Equal(new[] { ArgumentItem.IsValueValidPropertyName, "Value" }, changes);

			// "4x" does not parse as an integer, so the item turns invalid again.
			item.Value = "4x";
			Assert.False(item.IsValueValid);
		}
	}
}
