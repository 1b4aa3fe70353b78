/*
 * Checks that model elements are built and merged from received glow. Each glow element is first
 * sent through Received, which encodes it in a root collection, frames it with GlowOutput and
 * decodes it with GlowReader, so the model sees what the library really decodes. The node and
 * parameter tests show that an update keeps the fields it does not carry and reuses existing
 * content rows. The tree test builds a small tree and compares BuildPath with the lines a
 * RecordingWalker writes from BuildGlowTree. The matrix tests cover signal ordering, connection
 * operations and the parameters base path.
 */
using System.Collections.Generic;
using System.Linq;
using EmberLib;
using EmberLib.Framing;
using EmberLib.Glow;
using EmberLib.Glow.Framing;
using EmberPlusView.Model;
using Xunit;

namespace EmberPlusView.Tests
{
	/// <summary>
	/// The model's elements are built and updated from glow that went through the library's
	/// framing and decoding, as the port hands it on. They have no endpoint here.
	/// </summary>
	public class ModelTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts with its own empty root.
		/// </summary>
		readonly RootElement _root = new RootElement(null);

		/// <summary>
		/// Sends the element in a root collection through framing and back, and returns what the
		/// reader decoded.
		/// </summary>
		static T Received<T>(GlowElement glow) where T : GlowElement
		{
			var root = GlowRootElementCollection.CreateRoot();
			root.Insert(glow);

			var packages = new List<byte[]>();
			// Only the first FramedPackageLength bytes of each framed buffer are copied into the
			// list.
			using (var output = new GlowOutput(0, (sender, e) => packages.Add(e.FramedPackage.Take(e.FramedPackageLength).ToArray())))
			{
				root.Encode(output);
				output.Finish();
			}

			GlowContainer received = null;
			using (var reader = new GlowReader((sender, e) => received = (GlowContainer)e.Root, null))
			{
				// The packages are fed in the order they were produced; received is set when the
				// reader reports a complete root.
				foreach (var package in packages)
					reader.ReadBytes(package, 0, package.Length);
			}

			// Single fails the test unless the decoded root holds exactly one element of type T.
			return ((GlowElementCollectionBase)received).Elements.OfType<T>().Single();
		}

		[Fact]
		public void NodeUpdateKeepsAbsentFieldsAndUpdatesContentRowsInPlace()
		{
			var node = new Node(null, _root, Received<GlowNodeBase>(new GlowNode(1) { Identifier = "router", Description = "Main" }), 1);
			var rows = node.Contents.ToArray();
			// Rows exist only for fields the glow carried, here Identifier and Description, in
			// that order.
			Assert.Equal(new[] { "Identifier", "Description" }, rows.Select(row => row.FieldName));

			var nodeChanges = new List<string>();
			var rowChanges = new List<string>();
			node.PropertyChanged += (sender, e) => nodeChanges.Add(e.PropertyName);
			rows[1].PropertyChanged += (sender, e) => rowChanges.Add(e.PropertyName);

			// This update carries Description and IsOnline but no identifier, so the identifier
			// stays "router" and a new IsOnline row is appended after the old rows.
			node.Update(Received<GlowNodeBase>(new GlowNode(1) { Description = "Spare", IsOnline = false }));

			Assert.Equal("router", node.Identifier);
			Assert.Equal("Spare", node.Description);
			Assert.False(node.IsOnline);
			Assert.Contains("Description", nodeChanges);
			Assert.Equal(new[] { "Identifier", "Description", "IsOnline" }, node.Contents.Select(row => row.FieldName));
			// The existing row objects are reused and raise Value changes instead of being
			// replaced.
			Assert.Same(rows[0], node.Contents.First());
			Assert.Same(rows[1], node.Contents.ElementAt(1));
			Assert.Equal("router", rows[0].Value);
			Assert.Equal("Spare", rows[1].Value);
			Assert.Contains("Value", rowChanges);
		}

		[Fact]
		public void NodeHasChildrenFollowsTheDirectoryAnswer()
		{
			var node = new Node(null, _root, Received<GlowNodeBase>(new GlowNode(1) { Identifier = "router" }), 1);
			// A node whose glow had no children collection still reports children, so it can be
			// expanded.
			Assert.True(node.HasChildren);

			var changes = new List<string>();
			node.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

			var empty = new GlowNode(1);
			// EnsureChildren with no inserts yields an empty children collection, which tells the
			// model that the node has no children.
			empty.EnsureChildren();
			node.Update(Received<GlowNodeBase>(empty));
			Assert.False(node.HasChildren);
			// The update carries no other field, so HasChildren is the only change raised.
			Assert.Equal(new[] { "HasChildren" }, changes);

			var full = new GlowNode(1);
			full.EnsureChildren().Insert(new GlowNode(5) { Identifier = "child" });
			node.Update(Received<GlowNodeBase>(full));
			Assert.True(node.HasChildren);
		}

		[Fact]
		public void ParameterUpdateKeepsAbsentFields()
		{
			var glow = new GlowParameter(2)
			{
				Identifier = "gain",
				Value = new GlowValue(-6L),
				Minimum = new GlowMinMax(-60L),
				Maximum = new GlowMinMax(6.5),
				Access = ParameterAccess.ReadWrite,
				Enumeration = "low\nhigh",
			};
			var parameter = new Parameter(null, _root, Received<GlowParameterBase>(glow), 2, null);

			// The integer minimum -60 is read as the real -60.0, and the real maximum 6.5 stays
			// 6.5.
			Assert.Equal(-60.0, parameter.MinimumAsReal);
			Assert.Equal(6.5, parameter.MaximumAsReal);
			Assert.True(parameter.IsWriteable);
			// The enumeration text "low\nhigh" is split at the newline, and each name gets its
			// line index: low=0, high=1.
			Assert.Equal(new[] { new KeyValuePair<string, int>("low", 0), new KeyValuePair<string, int>("high", 1) }, parameter.Enumeration);

			// An update that carries only a value keeps the identifier, the range, the access and
			// the enumeration.
			parameter.Update(Received<GlowParameterBase>(new GlowParameter(2) { Value = new GlowValue(-3L) }));

			Assert.Equal(-3L, parameter.Value.Integer);
			Assert.Equal("gain", parameter.Identifier);
			Assert.Equal(-60.0, parameter.MinimumAsReal);
			Assert.Equal(6.5, parameter.MaximumAsReal);
			Assert.True(parameter.IsWriteable);
			Assert.Equal(2, parameter.Enumeration.Count());

			// Access Read alone turns IsWriteable off.
			parameter.Update(Received<GlowParameterBase>(new GlowParameter(2) { Access = ParameterAccess.Read }));
			Assert.False(parameter.IsWriteable);
		}

		[Fact]
		public void BuildPathAndBuildGlowTreeFollowTheElementTree()
		{
			var node = new Node(null, _root, Received<GlowNodeBase>(new GlowNode(1) { Identifier = "router" }), 1);
			_root.AddChild(node);
			var parameter = new Parameter(null, node, Received<GlowParameterBase>(new GlowParameter(2) { Identifier = "gain", Value = new GlowValue(-6L) }), 2, null);
			node.AddChild(parameter);
			var matrixGlow = new GlowMatrix(3) { Identifier = "xy", TargetCount = 2, SourceCount = 2 };
			node.AddChild(new Matrix(null, node, Received<GlowMatrixBase>(matrixGlow), 3));
			var functionGlow = new GlowFunction(4) { Identifier = "reset" };
			functionGlow.EnsureArguments().Insert(new GlowTupleItemDescription(GlowParameterType.Integer) { Name = "level" });
			var function = new Function(null, node, Received<GlowFunctionBase>(functionGlow), 4);
			node.AddChild(function);

			// The root has an empty path; each element appends its number to its parent's path, so
			// the parameter's path is 1 then 2.
			Assert.Empty(_root.BuildPath());
			Assert.Equal(new[] { 1, 2 }, parameter.BuildPath());
			Assert.Equal(new[] { 1, 4 }, function.BuildPath());

			var walker = new RecordingWalker();
			walker.Walk(_root.BuildGlowTree());
			// The walker sees the tree rebuilt from the model: the parameter value prints as -6,
			// the matrix prints its counts as 2x2, and the argument type prints as "integer".
			Assert.Equal(new[] { "1 router", "1.2 gain=-6", "1.3 xy 2x2", "1.4 reset(level integer)" }, walker.Lines);
		}

		[Fact]
		public void MatrixTakesSignalsAndConnectionsFromReceivedGlow()
		{
			var glow = new GlowMatrix(3)
			{
				Identifier = "xy",
				MatrixType = GlowMatrixType.NToN,
				AddressingMode = GlowMatrixAddressingMode.NonLinear,
				TargetCount = 2,
				SourceCount = 3,
				ParametersLocation = new GlowParametersLocation(7),
			};
			// The targets are inserted as 20 then 10, and the sources as 5, 1, 2; the model orders
			// both by number.
			glow.EnsureTargets().Insert(new GlowTarget(20));
			glow.EnsureTargets().Insert(new GlowTarget(10));
			foreach (var number in new[] { 5, 1, 2 })
				glow.EnsureSources().Insert(new GlowSource(number));
			glow.EnsureConnections().Insert(new GlowConnection(10) { Sources = new[] { 1, 5 } });

			var matrix = new Matrix(null, _root, Received<GlowMatrixBase>(glow), 3);

			Assert.Equal(GlowMatrixType.NToN, matrix.Type);
			// After sorting, target 10 has index 0 and 20 has index 1; source 5 comes after 1 and
			// 2, so its index is 2.
			Assert.Equal(new[] { 10, 20 }, matrix.Targets.Select(signal => signal.Number));
			Assert.Equal(1, matrix.GetTargetByIndex(1).Index);
			Assert.Equal(2, matrix.GetSourceByNumber(5).Index);
			// There are three sources, so index 3 is out of range and gives null.
			Assert.Null(matrix.GetSourceByIndex(3));
			Assert.Equal(new[] { 1, 5 }, matrix.GetTargetByIndex(0).ConnectedSources);
			// The relative parameters location 7 is appended to the matrix's own path 3, and the
			// matrix counts as having inline parameters.
			Assert.Equal(new[] { 3, 7 }, matrix.ParametersBasePath);
			Assert.True(matrix.HasInlineParameters);

			var refreshes = 0;
			// The whole update is expected to raise Refresh once, not once per connection.
			matrix.Refresh += (sender, e) => refreshes++;
			var update = new GlowMatrix(3);
			// For target 10, 2 is added to { 1, 5 } and 1 is then removed, which leaves { 5, 2 }.
			update.EnsureConnections().Insert(new GlowConnection(10) { Sources = new[] { 2 }, Operation = GlowConnectionOperation.Connect });
			update.EnsureConnections().Insert(new GlowConnection(10) { Sources = new[] { 1 }, Operation = GlowConnectionOperation.Disconnect });
			// A connection with no operation sets target 20 to { 2 }; the pending connection that
			// follows leaves it unchanged.
			update.EnsureConnections().Insert(new GlowConnection(20) { Sources = new[] { 2 } });
			update.EnsureConnections().Insert(new GlowConnection(20) { Sources = new[] { 5 }, Disposition = GlowConnectionDisposition.Pending });
			// Target 30 was never announced; the test expects a target at index 2, after 10 and
			// 20, that is not present.
			update.EnsureConnections().Insert(new GlowConnection(30) { Sources = new[] { 1 } });
			matrix.Update(Received<GlowMatrixBase>(update));

			Assert.Equal(1, refreshes);
			Assert.Equal(new[] { 5, 2 }, matrix.GetTargetByIndex(0).ConnectedSources);
			Assert.Equal(new[] { 2 }, matrix.GetTargetByIndex(1).ConnectedSources);
			Assert.True(matrix.GetTargetByIndex(1).IsPresent);
			Assert.False(matrix.GetTargetByIndex(2).IsPresent);
		}

		[Fact]
		public void LinearMatrixNumbersItsSignalsByIndex()
		{
			// With no addressing mode given, signals are numbered by their index, and the absolute
			// location { 9, 1 } is used as the base path unchanged.
			var glow = new GlowMatrix(3) { TargetCount = 2, SourceCount = 4, ParametersLocation = new GlowParametersLocation(new[] { 9, 1 }) };
			var matrix = new Matrix(null, _root, Received<GlowMatrixBase>(glow), 3);

			// Expanding it in the tree asks the provider for its directory.
			Assert.True(matrix.HasChildren);
			Assert.Equal(new[] { 0, 1 }, matrix.Targets.Select(signal => signal.Number));
			Assert.Equal(3, matrix.GetSourceByIndex(3).Number);
			Assert.True(matrix.GetSourceByIndex(3).IsPresent);
			Assert.Equal(new[] { 9, 1 }, matrix.ParametersBasePath);
			// An absolute parameters location does not count as inline.
			Assert.False(matrix.HasInlineParameters);
		}

		/// <summary>
		/// Writes a line per element the walker meets: its path and what identifies it.
		/// </summary>
		class RecordingWalker : GlowWalker
		{
			/// <summary>
			/// Holds one line per element, in walk order.
			/// </summary>
			public readonly List<string> Lines = new List<string>();

			protected override void OnNode(GlowNodeBase glow, int[] path)
			{
				Lines.Add(string.Join(".", path) + " " + glow.Identifier);
			}

			protected override void OnParameter(GlowParameterBase glow, int[] path)
			{
				Lines.Add(string.Join(".", path) + " " + glow.Identifier + "=" + glow.Value);
			}

			protected override void OnMatrix(GlowMatrixBase glow, int[] path)
			{
				Lines.Add(string.Join(".", path) + " " + glow.Identifier + " " + glow.TargetCount + "x" + glow.SourceCount);
			}

			protected override void OnFunction(GlowFunctionBase glow, int[] path)
			{
				// Each argument prints as its name and its type name, for example "level integer".
				var arguments = glow.TypedArguments.Select(item => item.Name + " " + new TupleItemDescription(item.Name, item.Type).TypeName);
				Lines.Add(string.Join(".", path) + " " + glow.Identifier + "(" + string.Join(", ", arguments) + ")");
			}

			/// <summary>
			/// Commands, stream entries and invocation results add no lines.
			/// </summary>
			protected override void OnCommand(GlowCommand glow, int[] path)
			{
			}

			protected override void OnStreamEntry(GlowStreamEntry glow)
			{
			}

			protected override void OnInvocationResult(GlowInvocationResult glow)
			{
			}
		}
	}
}
