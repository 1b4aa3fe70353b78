// Stand-in for an Ember+ device (provider): its element tree, held in memory while it runs.
// Each element keeps its contents in a Glow element of its kind, so that answers copy the
// fields from there.
using System;
using System.Collections.Generic;
using System.Linq;
using EmberLib.Glow;

namespace EmberDevice
{
    class DeviceElement
    {
        public DeviceElement(int number, GlowContentElement template)
        {
            Number = number;
            Template = template;
            Children = new List<DeviceElement>();
        }

        public int Number { get; private set; }

        /// <summary>
        /// A GlowNode, GlowParameter, GlowMatrix or GlowFunction holding the element's contents;
        /// null for the root.
        /// </summary>
        public GlowContentElement Template { get; private set; }

        public DeviceElement Parent { get; private set; }

        public List<DeviceElement> Children { get; private set; }

        /// <summary>
        /// A matrix's connected sources by target.
        /// </summary>
        public Dictionary<int, SortedSet<int>> Connections { get; set; }

        /// <summary>
        /// A function's work: the result values, or null when the arguments do not fit.
        /// </summary>
        public Func<GlowValue[], GlowValue[]> Function { get; set; }

        /// <summary>
        /// A stream parameter's value at a tick of the stream timer.
        /// </summary>
        public Func<long, GlowValue> Stream { get; set; }

        public GlowParameter Parameter
        {
            get { return Template as GlowParameter; }
        }

        public int[] Path
        {
            get { return Parent == null ? new int[0] : Parent.Path.Concat(new[] { Number }).ToArray(); }
        }

        public DeviceElement Add(DeviceElement child)
        {
            child.Parent = this;
            Children.Add(child);
            return child;
        }

        /// <summary>
        /// The element at the path below this one, or null.
        /// </summary>
        public DeviceElement Find(int[] path)
        {
            var current = this;
            foreach (var number in path)
            {
                current = current.Children.FirstOrDefault(child => child.Number == number);
                if (current == null)
                    return null;
            }
            return current;
        }
    }

    /// <summary>
    /// Builds the device's tree:
    /// 1 device
    ///   1 identity: 1 product (string, read-only), 2 version (string, read-only)
    ///   2 parameters: 1 gain (integer), 2 level (real, formula), 3 name (string), 4 mute (boolean),
    ///     5 mode (enum, enumeration), 6 color (enum, enumMap), 7 temperature (read-only),
    ///     8 meter (stream 1), 9 peak (stream 2 with a stream descriptor)
    ///   3 router: nToN matrix, 4 targets and 4 sources (0..3); children 1 labels (1 targets,
    ///     2 sources: one string parameter per signal) and 2 parameters (1 targets, 2 sources,
    ///     3 connections: a node per target, per source, per crosspoint holding a gain)
    ///   4 functions: 1 add (a, b -> sum), 2 reset (no arguments; sets gain to its default)
    ///   5 offline: a node that is not online
    ///   6 duplicates: 1 level and 2 Level
    /// </summary>
    static class DeviceTree
    {
        public const int SignalCount = 4;

        public static DeviceElement Build()
        {
            var root = new DeviceElement(0, null);
            var device = Node(root, 1, "device", "Ember+ device stand-in");
            ((GlowNode)device.Template).IsRoot = true;

            var identity = Node(device, 1, "identity", "Product identity");
            Param(identity, 1, "product", ParameterType.String, new GlowValue("EmberDevice"), ParameterAccess.Read);
            Param(identity, 2, "version", ParameterType.String, new GlowValue("1.0"), ParameterAccess.Read);

            var parameters = Node(device, 2, "parameters", "One parameter of each kind");
            var gain = Param(parameters, 1, "gain", ParameterType.Integer, new GlowValue(-60L), ParameterAccess.ReadWrite).Parameter;
            gain.Minimum = new GlowMinMax(-640L);
            gain.Maximum = new GlowMinMax(120L);
            gain.Format = "%.1f dB";
            gain.Factor = 10;
            gain.Step = 5;
            gain.Default = new GlowValue(-60L);
            var level = Param(parameters, 2, "level", ParameterType.Real, new GlowValue(0.5), ParameterAccess.ReadWrite).Parameter;
            level.Minimum = new GlowMinMax(0.0);
            level.Maximum = new GlowMinMax(1.0);
            level.SetFormula(new GlowFormulaSource("$*100", "$/100"));
            Param(parameters, 3, "name", ParameterType.String, new GlowValue("Studio A"), ParameterAccess.ReadWrite);
            Param(parameters, 4, "mute", ParameterType.Boolean, new GlowValue(false), ParameterAccess.ReadWrite);
            Param(parameters, 5, "mode", ParameterType.Enum, new GlowValue(1L), ParameterAccess.ReadWrite).Parameter.Enumeration = "Off\nSlow\nFast";
            var enumMap = new GlowStringIntegerCollection(GlowTags.ParameterContents.EnumMap);
            foreach (var entry in new[] { Tuple.Create("Red", 1), Tuple.Create("Green", 2), Tuple.Create("Blue", 4) })
                enumMap.Insert(new GlowStringIntegerPair(GlowTags.StringIntegerCollection.StringIntegerPair, entry.Item1, entry.Item2));
            Param(parameters, 6, "color", ParameterType.Enum, new GlowValue(2L), ParameterAccess.ReadWrite).Parameter.EnumMap = enumMap;
            Param(parameters, 7, "temperature", ParameterType.Integer, new GlowValue(42L), ParameterAccess.Read);
            var meter = Param(parameters, 8, "meter", ParameterType.Integer, new GlowValue(-60L), ParameterAccess.Read);
            meter.Parameter.StreamIdentifier = 1;
            meter.Parameter.Minimum = new GlowMinMax(-60L);
            meter.Parameter.Maximum = new GlowMinMax(0L);
            // The meter is a sine of the tick, not a measured level. Tick 0 gives -30, tick 6
            // gives 0 and tick 19 gives -60, and the cycle repeats about every 25 ticks (8π),
            // within the -60..0 range set above.
            meter.Stream = tick => new GlowValue((long)Math.Round(-30 + 30 * Math.Sin(tick / 4.0)));
            var peak = Param(parameters, 9, "peak", ParameterType.Octets, new GlowValue(new byte[] { 0 }), ParameterAccess.Read);
            peak.Parameter.StreamIdentifier = 2;
            peak.Parameter.StreamDescriptor = new GlowStreamDescription(GlowTags.ParameterContents.StreamDescriptor, 0, 0);
            // The peak stream is one computed byte rather than a measured value: it runs 0, 16, 32
            // … 240 and is back to 0 at tick 16, since 16 * 16 % 256 is 0.
            peak.Stream = tick => new GlowValue(new[] { (byte)(tick * 16 % 256) });

            BuildMatrix(device);

            var functions = Node(device, 4, "functions", "Functions to invoke");
            var add = Function(functions, 1, "add", new[] { "a", "b" }, new[] { "sum" });
            add.Function = arguments => arguments.Length == 2 && arguments.All(value => value != null && value.Type == GlowValueType.Integer)
                ? new[] { new GlowValue(arguments[0].Integer + arguments[1].Integer) }
                : null;
            var reset = Function(functions, 2, "reset", new string[0], new string[0]);
            reset.Function = arguments =>
            {
                if (arguments.Length != 0)
                    return null;
                gain.Value = gain.Default;
                return new GlowValue[0];
            };

            ((GlowNode)Node(device, 5, "offline", "A node that is offline").Template).IsOnline = false;

            var duplicates = Node(device, 6, "duplicates", "Two identifiers that differ in case only");
            Param(duplicates, 1, "level", ParameterType.Integer, new GlowValue(1L), ParameterAccess.ReadWrite);
            Param(duplicates, 2, "Level", ParameterType.Integer, new GlowValue(2L), ParameterAccess.ReadWrite);
            return root;
        }

        static void BuildMatrix(DeviceElement device)
        {
            var router = new DeviceElement(3, new GlowMatrix(3)
            {
                Identifier = "router",
                Description = "nToN matrix",
                MatrixType = GlowMatrixType.NToN,
                AddressingMode = GlowMatrixAddressingMode.Linear,
                TargetCount = SignalCount,
                SourceCount = SignalCount,
            });
            device.Add(router);
            router.Connections = new Dictionary<int, SortedSet<int>>
            {
                { 0, new SortedSet<int> { 0 } },
                { 1, new SortedSet<int> { 1 } },
                { 2, new SortedSet<int> { 2, 3 } },
                { 3, new SortedSet<int>() },
            };

            var matrix = (GlowMatrix)router.Template;
            var labelsPath = router.Path.Concat(new[] { 1 }).ToArray();
            matrix.EnsureLabels().Insert(new GlowLabel { BasePath = labelsPath, Description = "Primary" });
            matrix.ParametersLocation = new GlowParametersLocation(router.Path.Concat(new[] { 2 }).ToArray());

            var labels = Node(router, 1, "labels", "Signal labels");
            var targetLabels = Node(labels, 1, "targets", null);
            var sourceLabels = Node(labels, 2, "sources", null);
            var parameters = Node(router, 2, "parameters", "Signal and crosspoint parameters");
            var targetParameters = Node(parameters, 1, "targets", null);
            var sourceParameters = Node(parameters, 2, "sources", null);
            var crosspointParameters = Node(parameters, 3, "connections", null);
            for (var number = 0; number < SignalCount; number++)
            {
                Param(targetLabels, number, "t" + number, ParameterType.String, new GlowValue("Out " + (number + 1)), ParameterAccess.ReadWrite);
                Param(sourceLabels, number, "s" + number, ParameterType.String, new GlowValue("In " + (number + 1)), ParameterAccess.ReadWrite);
                Param(Node(targetParameters, number, "t" + number, null), 1, "gain", ParameterType.Integer, new GlowValue(0L), ParameterAccess.ReadWrite);
                Param(Node(sourceParameters, number, "s" + number, null), 1, "gain", ParameterType.Integer, new GlowValue(0L), ParameterAccess.ReadWrite);
                var target = Node(crosspointParameters, number, "t" + number, null);
                for (var source = 0; source < SignalCount; source++)
                    Param(Node(target, source, "s" + source, null), 1, "gain", ParameterType.Integer, new GlowValue(0L), ParameterAccess.ReadWrite);
            }
        }

        static DeviceElement Node(DeviceElement parent, int number, string identifier, string description)
        {
            return parent.Add(new DeviceElement(number, new GlowNode(number) { Identifier = identifier, Description = description }));
        }

        static DeviceElement Param(DeviceElement parent, int number, string identifier, int type, GlowValue value, int access)
        {
            return parent.Add(new DeviceElement(number, new GlowParameter(number) { Identifier = identifier, Type = type, Value = value, Access = access }));
        }

        static DeviceElement Function(DeviceElement parent, int number, string identifier, string[] arguments, string[] result)
        {
            var function = new GlowFunction(number) { Identifier = identifier };
            foreach (var name in arguments)
                function.EnsureArguments().Insert(new GlowTupleItemDescription(ParameterType.Integer) { Name = name });
            foreach (var name in result)
                function.EnsureResult().Insert(new GlowTupleItemDescription(ParameterType.Integer) { Name = name });
            return parent.Add(new DeviceElement(number, function));
        }
    }
}
