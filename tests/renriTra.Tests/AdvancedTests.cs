/*
 * Tests three renriTra.Advanced helpers: NotifyPropertyChanged raising the dependants declared
 * with IsDependentOn, the Validate chain throwing for the first null argument, and NameOf reading
 * a member name from a lambda.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using renriTra.Advanced;
using renriTra.Advanced.Validation;
using Xunit;

namespace renriTra.Tests
{
    public class AdvancedTests
    {
        class Sample : NotifyPropertyChanged
        {
            public int Width { get; set; }
            public int Height { get; set; }

            /// <summary>
            /// Area depends on both Width and Height, and Name only on Width.
            /// </summary>
            [IsDependentOn("Width"), IsDependentOn("Height")]
            public int Area { get { return Width * Height; } }

            [IsDependentOn("Width")]
            public string Name { get; set; }

            public void Raise(string propertyName)
            {
                OnPropertyChanged(propertyName);
            }
        }

        [Fact]
        public void PropertyChangedIsRaisedForThePropertyThenItsDependants()
        {
            var sample = new Sample();
            var raised = new List<string>();
            sample.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // Raising Height also raises Area once; Area has no dependants, so raising it gives
            // only Area.
            sample.Raise("Height");
            sample.Raise("Area");
            Assert.Equal(new[] { "Height", "Area", "Area" }, raised);

            raised.Clear();
            sample.Raise("Width");
            Assert.Equal("Width", raised[0]);
            // The order of the dependants is not fixed, so they are sorted before comparing.
            Assert.Equal(new[] { "Area", "Name" }, raised.Skip(1).OrderBy(n => n));
        }

        [Fact]
        public void ValidateThrowsNamingTheFirstNullArgument()
        {
            object given = new object();
            string missing = null;

            Validate.Begin().IsNotNull(given, () => given).End();
            var exception = Assert.Throws<ArgumentNullException>(
                () => Validate.Begin().IsNotNull(given, () => given).IsNotNull(missing, () => missing).End());
            Assert.Equal("missing", exception.ParamName);
        }

        [Fact]
        public void NameOfGivesTheMemberNameOfValueAndReferenceMembers()
        {
            // This works for a value-type member (int) and for a reference-type member (string)
            // alike.
            Assert.Equal("Area", NameOf<Sample>.Member(s => s.Area));
            Assert.Equal("Name", NameOf<Sample>.Member(s => s.Name));
        }
    }
}
