// Stand-in for an Ember+ device (provider): answers the consumer's requests (getDirectory, set
// value, matrix connection, invoke, subscribe/unsubscribe) in the nested or the qualified form
// as the request came, and streams the subscribed parameters' values.
using System.Collections.Generic;
using System.Linq;
using EmberLib;
using EmberLib.Glow;

namespace EmberDevice
{
    class Device
    {
        readonly object _sync = new object();
        readonly DeviceElement _root = DeviceTree.Build();
        readonly List<Client> _clients = new List<Client>();
        long _tick;

        public void AddClient(Client client)
        {
            lock (_sync)
                _clients.Add(client);
        }

        public void RemoveClient(Client client)
        {
            lock (_sync)
                _clients.Remove(client);
        }

        /// <summary>
        /// Walks a received root and sends the answers once the state lock is released.
        /// </summary>
        public void Handle(Client client, EmberNode root)
        {
            var glow = root as GlowContainer;
            if (glow == null)
                return;

            RequestWalker walker;
            lock (_sync)
            {
                walker = new RequestWalker(this, client);
                glow.Accept(walker, null);
            }

            // Answers go only to the client whose message this was, so other connected clients
            // hear nothing of a value or connection it changed, nor of the gain that the reset
            // function puts back. An Ember+ provider reports such changes to its other consumers
            // as well.
            foreach (var answer in walker.Answers)
                client.Send(answer);
        }

        /// <summary>
        /// Sends each client that has subscriptions one StreamCollection with the current value of
        /// every stream it subscribed to.
        /// </summary>
        public void SendStreams()
        {
            var messages = new List<KeyValuePair<Client, GlowStreamCollection>>();
            lock (_sync)
            {
                _tick++;
                foreach (var client in _clients.Where(c => c.Subscriptions.Count > 0))
                {
                    var collection = GlowStreamCollection.CreateRoot();
                    foreach (var element in client.Subscriptions)
                    {
                        // Each stream value is computed from the tick count, which rises by one
                        // per call of this method, so whoever calls it sets the pace rather than
                        // any measured signal as on a real device. The value is also stored in the
                        // parameter, so a later getDirectory returns the last one streamed.
                        var value = element.Stream(_tick);
                        element.Parameter.Value = value;
                        collection.Insert(new GlowStreamEntry(element.Parameter.StreamIdentifier.Value, value));
                    }
                    messages.Add(new KeyValuePair<Client, GlowStreamCollection>(client, collection));
                }
            }

            foreach (var message in messages)
                message.Key.Send(message.Value);
        }

        /// <summary>
        /// A new Glow element for the device element in the requested form, holding the contents
        /// fields that the dirFieldMask selects; a matrix also gets its signals and connections.
        /// </summary>
        static GlowContentElement Describe(DeviceElement element, bool isQualified, int mask)
        {
            var result = NewGlow(element, isQualified);
            var contents = new EmberSet(GlowTags.Node.Contents);
            var source = element.Template[GlowTags.Node.Contents] as EmberSet;
            if (source != null)
            {
                foreach (var field in source.Where(field => IsSelected(element, field.Tag.Number, mask)))
                    contents.Insert(field);
            }
            if (contents.Count > 0)
                result.Insert(contents);

            var matrix = result as GlowMatrixBase;
            if (matrix != null && (mask <= GlowFieldFlags.Default || mask == GlowFieldFlags.Connections))
            {
                for (var number = 0; number < DeviceTree.SignalCount; number++)
                {
                    matrix.EnsureTargets().Insert(new GlowTarget(number));
                    matrix.EnsureSources().Insert(new GlowSource(number));
                }
                foreach (var pair in element.Connections)
                    matrix.EnsureConnections().Insert(new GlowConnection(pair.Key) { Sources = pair.Value.ToArray() });
            }
            return result;
        }

        static bool IsSelected(DeviceElement element, int contentsTag, int mask)
        {
            switch (mask)
            {
                case GlowFieldFlags.Identifier:
                case GlowFieldFlags.Tree:
                    return contentsTag == GlowTags.NodeContents.Identifier.Number;
                case GlowFieldFlags.Description:
                    return contentsTag == GlowTags.NodeContents.Description.Number;
                case GlowFieldFlags.Value:
                    return element.Parameter != null && contentsTag == GlowTags.ParameterContents.Value.Number;
                case GlowFieldFlags.Connections:
                    return false;
                default:
                    return true;
            }
        }

        static GlowContentElement NewGlow(DeviceElement element, bool isQualified)
        {
            var template = element.Template;
            if (template is GlowParameterBase)
                return isQualified ? new GlowQualifiedParameter(element.Path) : (GlowContentElement)new GlowParameter(element.Number);
            if (template is GlowMatrixBase)
                return isQualified ? new GlowQualifiedMatrix(element.Path) : (GlowContentElement)new GlowMatrix(element.Number);
            if (template is GlowFunctionBase)
                return isQualified ? new GlowQualifiedFunction(element.Path) : (GlowContentElement)new GlowFunction(element.Number);
            return isQualified ? new GlowQualifiedNode(element.Path) : (GlowContentElement)new GlowNode(element.Number);
        }

        /// <summary>
        /// A root holding the glow: as it is when qualified, else inside each ancestor.
        /// </summary>
        static GlowContainer Wrap(DeviceElement element, GlowContentElement glow)
        {
            if (!glow.IsQualified)
            {
                for (var ancestor = element.Parent; ancestor.Parent != null; ancestor = ancestor.Parent)
                {
                    var wrapper = NewGlow(ancestor, false);
                    wrapper.EnsureChildren().Insert(glow);
                    glow = wrapper;
                }
            }
            var root = GlowRootElementCollection.CreateRoot();
            root.Insert(glow);
            return root;
        }

        /// <summary>
        /// The element with its children (one level), each with the fields the mask selects; for
        /// the root, the top-level elements.
        /// </summary>
        GlowContainer GetDirectory(DeviceElement element, bool isQualified, int mask)
        {
            if (element.Parent == null)
            {
                var root = GlowRootElementCollection.CreateRoot();
                foreach (var child in element.Children)
                    root.Insert(Describe(child, false, mask));
                return root;
            }

            // A node answers with its children alone; its own fields came with its parent's answer.
            var glow = element.Template is GlowNodeBase ? NewGlow(element, isQualified) : Describe(element, isQualified, mask);
            var children = glow.EnsureChildren();
            foreach (var child in element.Children)
                children.Insert(Describe(child, false, mask));
            return Wrap(element, glow);
        }

        /// <summary>
        /// Stores a value of the parameter's type (an integer also does for a real) within its
        /// range when the parameter is writable; otherwise the value stays as it was.
        /// </summary>
        static void SetValue(GlowParameter parameter, GlowValue value)
        {
            if (!parameter.IsWriteable)
                return;

            var type = parameter.Type ?? value.Type;
            if (type == ParameterType.Real && value.Type == GlowValueType.Integer)
                value = new GlowValue((double)value.Integer);
            var fits = type == ParameterType.Enum ? value.Type == GlowValueType.Integer : value.Type == type;
            if (!fits)
                return;

            var minimum = parameter.Minimum;
            var maximum = parameter.Maximum;
            var number = value.Type == GlowValueType.Integer ? value.Integer : value.Real;
            if (minimum != null && number < (minimum.Type == GlowValueType.Integer ? minimum.Integer : minimum.Real))
                return;
            if (maximum != null && number > (maximum.Type == GlowValueType.Integer ? maximum.Integer : maximum.Real))
                return;
            parameter.Value = value;
        }

        /// <summary>
        /// Applies a connection to an nToN matrix: absolute sets the target's sources, connect
        /// adds and disconnect removes. Returns the target's resulting connection, or null for an
        /// unknown target.
        /// </summary>
        static GlowConnection Connect(DeviceElement matrix, GlowConnection connection)
        {
            SortedSet<int> connected;
            if (!matrix.Connections.TryGetValue(connection.Target, out connected))
                return null;

            var sources = (connection.Sources ?? new int[0]).Where(source => source >= 0 && source < DeviceTree.SignalCount).ToArray();
            var before = connected.ToArray();
            switch (connection.Operation ?? GlowConnectionOperation.Absolute)
            {
                case GlowConnectionOperation.Connect:
                    connected.UnionWith(sources);
                    break;
                case GlowConnectionOperation.Disconnect:
                    connected.ExceptWith(sources);
                    break;
                default:
                    connected.Clear();
                    connected.UnionWith(sources);
                    break;
            }

            return new GlowConnection(connection.Target)
            {
                Sources = connected.ToArray(),
                Disposition = before.SequenceEqual(connected) ? GlowConnectionDisposition.Tally : GlowConnectionDisposition.Modified,
            };
        }

        /// <summary>
        /// Turns one received message into answers. The form of an answer follows the request: a
        /// qualified element makes what it holds qualified, a top-level nested element nested.
        /// </summary>
        class RequestWalker : GlowWalker
        {
            readonly Device _device;
            readonly Client _client;
            bool _isQualified;

            public RequestWalker(Device device, Client client)
            {
                _device = device;
                _client = client;
                Answers = new List<GlowContainer>();
            }

            public List<GlowContainer> Answers { get; private set; }

            DeviceElement Find(GlowContentElement glow, int[] path)
            {
                if (glow.IsQualified)
                    _isQualified = true;
                else if (path.Length == 1)
                    _isQualified = false;
                return _device._root.Find(path);
            }

            protected override void OnNode(GlowNodeBase glow, int[] path)
            {
                Find(glow, path);
            }

            protected override void OnFunction(GlowFunctionBase glow, int[] path)
            {
                Find(glow, path);
            }

            protected override void OnParameter(GlowParameterBase glow, int[] path)
            {
                var element = Find(glow, path);
                var value = glow.Value;
                if (element == null || element.Parameter == null || value == null)
                    return;

                SetValue(element.Parameter, value);
                Answers.Add(Wrap(element, Describe(element, _isQualified, GlowFieldFlags.Value)));
            }

            protected override void OnMatrix(GlowMatrixBase glow, int[] path)
            {
                var element = Find(glow, path);
                var connections = glow.TypedConnections;
                if (element == null || element.Connections == null || connections == null)
                    return;

                var answer = NewGlow(element, _isQualified);
                foreach (var connection in connections)
                {
                    var result = Connect(element, connection);
                    if (result != null)
                        ((GlowMatrixBase)answer).EnsureConnections().Insert(result);
                }
                Answers.Add(Wrap(element, answer));
            }

            protected override void OnCommand(GlowCommand glow, int[] path)
            {
                var element = _device._root.Find(path);
                if (element == null)
                    return;

                var isQualified = path.Length > 0 && _isQualified;
                switch (glow.Number)
                {
                    case GlowCommandType.GetDirectory:
                        Answers.Add(_device.GetDirectory(element, isQualified, glow.DirFieldMask ?? GlowFieldFlags.All));
                        break;
                    case GlowCommandType.Subscribe:
                        if (element.Stream != null)
                            _client.Subscriptions.Add(element);
                        break;
                    case GlowCommandType.Unsubscribe:
                        _client.Subscriptions.Remove(element);
                        break;
                    case GlowCommandType.Invoke:
                        if (element.Function != null)
                            Answers.Add(Invoke(element, glow.Invocation));
                        break;
                }
            }

            static GlowContainer Invoke(DeviceElement function, GlowInvocation invocation)
            {
                var arguments = (invocation != null ? invocation.ArgumentValues : null) ?? new GlowValue[0];
                var result = function.Function(arguments);
                var answer = GlowInvocationResult.CreateRoot(invocation != null ? invocation.InvocationId ?? 0 : 0);
                answer.Success = result != null;
                if (result != null && result.Length > 0)
                    answer.ResultValues = result;
                return answer;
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
