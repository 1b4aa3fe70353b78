/*
 * Connects a Port to a local tree of model elements on a Dispatcher. Outgoing calls wrap a glow
 * element in one of two forms: a chain of numbered containers, one per ancestor; or a single
 * qualified element that carries the full path. Either form is then inserted into a root
 * collection and written to the port. Incoming roots are walked on the dispatcher by the nested
 * Walker. It finds or creates model elements by path, feeds stream values to parameters grouped by
 * stream identifier, notifies parameter update sinks whose base path matches, and completes
 * pending invocations by id. Port state changes are also marshalled to the dispatcher: probing
 * sends a root GetDirectory, and error or closed may clear the tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Windows;
using renriTra;
using renriTra.Advanced;
using renriTra.Collections;
using renriTra.Wpf;
using System.Windows.Threading;
using renriTra.Advanced.Validation;
using EmberLib.Glow;
using EmberLib;
using EmberPlusView.Aop;
using EmberPlusView.Remote;
using System.ComponentModel.Design;

namespace EmberPlusView
{
	[NotifyPropertyChanged]
	internal class GlowEndPoint : renriTra.Advanced.NotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Source of invocation ids; read and then incremented by each IssueInvoke, so the first id
		/// sent is 1.
		/// </summary>
		int _nextInvocationId;

		readonly Walker _walker;
		/// <summary>
		/// Parameters grouped by stream identifier, kept by UpdateParameterSubscription and read by
		/// OnStreamEntry to push stream values.
		/// </summary>
		readonly Dictionary<int, List<Model.Parameter>> _parametersByStream;
		/// <summary>
		/// Pairs of base path and sink; OnParameter notifies a sink for each parameter path that
		/// StartsWith its base path.
		/// </summary>
		readonly LinkedList<Tuple<int[], Model.IParameterUpdateSink>> _parameterUpdateSinks;
		/// <summary>
		/// Invocations waiting for a result, keyed by invocation id; an entry is removed once its
		/// result arrives.
		/// </summary>
		readonly Dictionary<int, Model.Invocation> _invocationsById;

		#region Construction/Destruction
		public GlowEndPoint(Port port, Dispatcher dispatcher)
		{
			_nextInvocationId = 1;
			_parametersByStream = new Dictionary<int, List<Model.Parameter>>();
			_parameterUpdateSinks = new LinkedList<Tuple<int[], Model.IParameterUpdateSink>>();
			_invocationsById = new Dictionary<int, Model.Invocation>();

			// Port must not be null, because the lines below read port.State and subscribe to its
			// events.
			Validate.Begin()
				.IsNotNull(port, () => port)
				.IsNotNull(dispatcher, () => dispatcher)
				.End();

			// The walker keeps a reference to this endpoint so it can reach the private
			// collections and GetElementAt.
			_walker = new Walker(this);
			Port = port;
			PortState = port.State;
			Root = new Model.RootElement(this);
			Dispatcher = dispatcher;

			// Subscribed only after every property is set, so the handlers never see a partly
			// built endpoint.
			Port.PropertyChanged += Port_PropertyChanged;
			Port.EmberRootReady += Port_EmberRootReady;
		}
		#endregion

		#region Properties
		public Port Port
		{
			get;
			private set;
		}

		public PortState PortState
		{
			get;
			private set;
		}

		public Model.RootElement Root
		{
			get;
			private set;
		}

		public Dispatcher Dispatcher
		{
			get;
			private set;
		}

		public bool IsQualifiedModeEnabled
		{
			get;
			set;
		}

		[IsDependentOn("Port")]
		public string Path
		{
			get { return Port.EndPointName; }
		}

		public bool HasChildren
		{
			get { return true; }
		}
		#endregion

		#region Methods
		#region Interface
		public void Connect()
		{
			Port.Connect();
		}

		public void Close()
		{
			Port.Close();
		}

		/// <summary>
		/// Wraps the raw command type in a GlowCommand; for example, the probing handler passes
		/// null and GetDirectory, which sends the command directly under the root.
		/// </summary>
		public void IssueCommand(Model.Element local, int commandType)
		{
			var glow = new GlowCommand(commandType);
			IssueCommand(local, glow);
		}

		/// <summary>
		/// Issues the command for the specified local object.
		/// </summary>
		/// <param name="local">if is <c>null</c>, the glow is treated as issued against the root.</param>
		/// <param name="glow">The glow.</param>
		public void IssueCommand(Model.Element local, GlowCommand glow)
		{
			// A null local always uses the tree form, since the qualified form needs a path; with
			// null the tree loop is skipped and the glow sits at the root.
			if (local == null || !IsQualifiedModeEnabled)
			{
				BuildAndWriteTree(local, glow);
			}
			else
			{
				BuildAndWriteQualified(local, glow);
			}
		}

		/// <summary>
		/// Always sends a qualified node for the given path, whatever IsQualifiedModeEnabled says.
		/// </summary>
		public void IssueCommand(int[] nodePath, GlowCommand glow)
		{
			BuildAndWriteQualified(nodePath, glow);
		}

		/// <summary>
		/// Sets the value of a parameter at this endpoint to the specified value.
		/// </summary>
		/// <param name="param">The parameter.</param>
		/// <param name="value">The new value.</param>
		public void SetValue(Model.Parameter param, GlowValue value)
		{
			// In qualified mode the parameter is addressed by its full path directly in the root;
			// otherwise it is addressed by number and nested under its parent chain.
			if (IsQualifiedModeEnabled)
			{
				var glow = new GlowQualifiedParameter(param.BuildPath()) { Value = value };
				BuildAndWriteRoot(glow);
			}
			else
			{
				var glow = new GlowParameter(param.Number) { Value = value };
				BuildAndWriteTree(param.Parent, glow);
			}
		}

		public void IssueConnect(Model.Matrix matrix, GlowConnection glow)
		{
			if (IsQualifiedModeEnabled)
			{
				var matrixGlow = new GlowQualifiedMatrix(matrix.BuildPath());
				matrixGlow.EnsureConnections().Insert(glow);
				BuildAndWriteRoot(matrixGlow);
			}
			else
			{
				var matrixGlow = new GlowMatrix(matrix.Number);
				matrixGlow.EnsureConnections().Insert(glow);
				BuildAndWriteTree(matrix.Parent, matrixGlow);
			}
		}

		public void IssueInvoke(Model.Function function, GlowValue[] arguments)
		{
			// The current value becomes this invocation's id, and the counter moves on for the
			// next call.
			var invocationId = _nextInvocationId++;
			var invocation = new GlowInvocation(GlowTags.Command.Invocation) { InvocationId = invocationId };
			if (arguments != null)
			{
				invocation.ArgumentValues = arguments;
			}

			var cmd = new GlowCommand(GlowCommandType.Invoke) { Invocation = invocation };

			// Zip pairs descriptors and values by position and stops at the shorter sequence; a
			// function without declared arguments gets null.
			var args = 
				function.Arguments != null && function.Arguments.Any() ?
				function.Arguments.Zip(arguments, (desc, value) => new Model.TupleItem(desc, value))
				: null;
			// The invocation is stored before the command is written, so a result that arrives
			// later can be matched by id.
			var localInv = function.AddInvocation(invocationId, args);
			_invocationsById[invocationId] = localInv;

			if (IsQualifiedModeEnabled)
			{
				var fnGlow = new GlowQualifiedFunction(function.BuildPath());
				fnGlow.EnsureChildren().Insert(cmd);
				BuildAndWriteRoot(fnGlow);
			}
			else
			{
				var fnGlow = new GlowFunction(function.Number);
				fnGlow.EnsureChildren().Insert(cmd);
				BuildAndWriteTree(function.Parent, fnGlow);
			}
		}

		/// <summary>
		/// Every outgoing message ends here: a fresh root collection holding one element, written
		/// to the port.
		/// </summary>
		public void BuildAndWriteRoot(GlowElement glow)
		{
			var root = GlowRootElementCollection.CreateRoot();
			root.Insert(glow);
			Port.Write(root);
		}

		public void RegisterParameterUpdateSink(int[] basePath, Model.IParameterUpdateSink sink)
		{
			// Skips adding when an entry for the same sink already has a base path for which
			// StartsWith(basePath) holds.
			if (!_parameterUpdateSinks.Any(pus => pus.Item1.StartsWith(basePath) && pus.Item2 == sink))
			{
				_parameterUpdateSinks.AddLast(Tuple.Create(basePath, sink));
			}
		}

		public void UnregisterParameterUpdateSink(Model.IParameterUpdateSink sink)
		{
			// The matches are copied to an array first, because removing from the LinkedList while
			// enumerating it would break the enumeration.
			var removees = _parameterUpdateSinks.Where(pus => pus.Item2 == sink).ToArray();

			foreach (var removee in removees)
			{
				_parameterUpdateSinks.Remove(removee);
			}
		}
		#endregion

		#region Implementation
		/// <summary>
		/// Wraps glow in one container per ancestor, innermost first, up to the root. Example: a
		/// glow under node 2, which is under node 1, becomes GlowNode(1){GlowNode(2){glow}}, and
		/// the loop stops at the root.
		/// </summary>
		void BuildAndWriteTree(Model.Element local, GlowElement glow)
		{
			while (local != null && !local.IsRoot)
			{
				GlowContentElement current;
				// The container type mirrors the model type; any other element type falls back to
				// GlowNode.
				if (local is Model.Parameter)
				{
					current = new GlowParameter(local.Number);
				}
				else if (local is Model.Matrix)
				{
					current = new GlowMatrix(local.Number);
				}
				else if (local is Model.Function)
				{
					current = new GlowFunction(local.Number);
				}
				else
				{
					current = new GlowNode(local.Number);
				}

				current.EnsureChildren().Insert(glow);
				glow = current;
				local = local.Parent;
			}

			BuildAndWriteRoot(glow);
		}

		void BuildAndWriteQualified(Model.Element local, GlowElement glow)
		{
			// If local is none of the four handled model types, qualGlow stays null and nothing is
			// written.
			GlowContentElement qualGlow = null;
			var path = local.BuildPath();
			if (local is Model.Parameter)
			{
				qualGlow = new GlowQualifiedParameter(path);
			}
			else if (local is Model.Matrix)
			{
				qualGlow = new GlowQualifiedMatrix(path);
			}
			else if (local is Model.Function)
			{
				qualGlow = new GlowQualifiedFunction(path);
			}
			else if (local is Model.Node)
			{
				qualGlow = new GlowQualifiedNode(path);
			}

			if (qualGlow != null)
			{
				qualGlow.EnsureChildren().Insert(glow);
				BuildAndWriteRoot(qualGlow);
			}
		}

		void BuildAndWriteQualified(int[] nodePath, GlowElement glow)
		{
			var qualGlow = new GlowQualifiedNode(nodePath);
			qualGlow.EnsureChildren().Insert(glow);
			BuildAndWriteRoot(qualGlow);
		}

		/// <summary>
		/// Follows path by element number from Root. On success it returns the element and sets
		/// parent to its parent. If only the last step is missing, it returns null with parent set
		/// so the caller can create the element. Example: [1,4] with node 1 but no child 4 gives
		/// null and parent node 1. A missing earlier step gives parent null, and an empty path
		/// returns Root with parent null.
		/// </summary>
		private Model.Element GetElementAt(int[] path, out Model.Element parent)
		{
			Model.Element current = Root;
			parent = null;
			for (var index = 0; index < path.Length; index++)
			{
				var child = current.Children.Where(elem => elem.Number == path[index]).FirstOrDefault();
				if (child == null)
				{
					parent = (index == path.Length - 1) ? current : null;
					return null;
				}

				parent = current;
				current = child;
			}

			return current;
		}

		/// <summary>
		/// Does nothing when the glow has no stream identifier. Otherwise it removes local from the
		/// list for the identifier local holds now, then adds it to the glow's list, creating that
		/// list on first use. When both identifiers are equal, removing and then adding leaves a
		/// single entry.
		/// </summary>
		private void UpdateParameterSubscription(Model.Parameter local, GlowParameterBase glow)
		{
			if (glow.StreamIdentifier != null)
			{
				List<Model.Parameter> params_;
				if (local.StreamIdentifier != null)
				{
					if (_parametersByStream.TryGetValue(local.StreamIdentifier.Value, out params_))
					{
						params_.Remove(local);
					}
				}

				if (_parametersByStream.TryGetValue(glow.StreamIdentifier.Value, out params_))
				{
					params_.Add(local);
				}
				else
				{
					params_ = new List<Model.Parameter>();
					params_.Add(local);
					_parametersByStream.Add(glow.StreamIdentifier.Value, params_);
				}
			}
		}
		#endregion
		#endregion

		#region Events
		void Port_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == NameOf<Port>.Member(t => t.State))
			{
				// The state is read here, before BeginInvoke, so the queued work applies the state
				// seen when the event fired.
				var portState = Port.State;
				Dispatcher.BeginInvoke(() =>
					{
						PortState = portState;
						if (portState == PortState.ProtocolProbing)
						{
							IssueCommand(null, GlowCommandType.GetDirectory);
						}

						if (portState == PortState.Error || portState == PortState.Closed)
						{
							// The tree is cleared only when the setting asks for it; otherwise the
							// last known elements stay visible.
							if (Settings.Instance.IsTreeClearedOnDisconnect)
							{
								Root.ClearChildren();
							}
						}
					}
					);
			}
		}

		void Port_EmberRootReady(object sender, Port.EmberRootReadyArgs e)
		{
			// Walk within our context.
			Dispatcher.BeginInvoke(() =>
			{
				// The walk runs on the dispatcher, so model elements are created and changed
				// there.
				e.Root.Accept(_walker, null);
			});
		}
		#endregion

		#region Walker

		class Walker : GlowWalker
		{
			readonly GlowEndPoint _endPoint;

			public Walker(GlowEndPoint endPoint)
			{
				_endPoint = endPoint;
			}

			/// <summary>
			/// A missing node is created under the known parent. An existing node is updated. An
			/// existing element of another type is left alone.
			/// </summary>
			protected override void OnNode(GlowNodeBase glow, int[] path)
			{
				Model.Element parent;
				var elem = _endPoint.GetElementAt(path, out parent);
				if (parent != null)
				{
					var node = elem as Model.Node;
					if (elem == null)
					{
						node = new Model.Node(_endPoint, parent, glow, path.Last());
						parent.AddChild(node);
					}
					else if (node != null)
					{
						node.Update(glow);
					}
				}
			}

			/// <summary>
			/// Places and updates the parameter like OnNode, then refreshes its stream
			/// subscription.
			/// </summary>
			protected override void OnParameter(GlowParameterBase glow, int[] path)
			{
				Model.Element parent;
				var elem = _endPoint.GetElementAt(path, out parent);
				if (parent != null)
				{
					var param = elem as Model.Parameter;
					if (elem == null)
					{
						param = new Model.Parameter(_endPoint, parent, glow, path.Last(), glow.EffectiveParameterType);
						parent.AddChild(param);
					}
					else if (param != null)
					{
						param.Update(glow);
					}

					if (param != null)
					{
						_endPoint.UpdateParameterSubscription(param, glow);
					}
				}

				// Sinks are notified even when no model element could be placed for this path.
				var observers = _endPoint._parameterUpdateSinks.Where(sup => path.StartsWith(sup.Item1)).Select(sup => sup.Item2);

				foreach (var observer in observers)
				{
					observer.NotifyParameter(path, glow);
				}
			}

			protected override void OnMatrix(GlowMatrixBase glow, int[] path)
			{
				Model.Element parent;
				var elem = _endPoint.GetElementAt(path, out parent);
				if (parent != null)
				{
					var matrix = elem as Model.Matrix;
					if (elem == null)
					{
						matrix = new Model.Matrix(_endPoint, parent, glow, path.Last());
						parent.AddChild(matrix);
					}
					else if (matrix != null)
					{
						matrix.Update(glow);
					}
				}
			}

			/// <summary>
			/// Each parameter subscribed to the entry's identifier gets the same value; entries
			/// with unknown identifiers are ignored.
			/// </summary>
			protected override void OnStreamEntry(GlowStreamEntry glow)
			{
				List<Model.Parameter> params_;
				if (_endPoint._parametersByStream.TryGetValue(glow.StreamIdentifier, out params_))
				{
					var value = glow.StreamValue;
					foreach (var param in params_)
					{
						param.Value = value;
					}
				}
			}

			protected override void OnFunction(GlowFunctionBase glow, int[] path)
			{
				Model.Element parent;
				var elem = _endPoint.GetElementAt(path, out parent);
				if (parent != null)
				{
					var function = elem as Model.Function;
					if (elem == null)
					{
						function = new Model.Function(_endPoint, parent, glow, path.Last());
						parent.AddChild(function);
					}
					else if (function != null)
					{
						function.Update(glow);
					}
				}
			}

			protected override void OnInvocationResult(GlowInvocationResult glow)
			{
				var invocationId = glow.InvocationId;
				Model.Invocation invocation;
				if (_endPoint._invocationsById.TryGetValue(invocationId, out invocation))
				{
					// Result descriptors and values are zipped by position; if either side is
					// null, there are no results.
					IEnumerable<Model.TupleItem> results =
						invocation.Function.Result != null && glow.ResultValues != null
						? invocation.Function.Result.Zip(glow.ResultValues, (desc, v) => new Model.TupleItem(desc, v))
						: null;
					// A missing Success flag counts as success. Removing the entry means a
					// repeated result for the same id is ignored.
					invocation.InvocationResult = new Model.InvocationResult(invocationId, glow.Success ?? true, results);
					_endPoint._invocationsById.Remove(invocationId);
				}
			}

			/// <summary>
			/// Commands that arrive from the remote side are ignored.
			/// </summary>
			protected override void OnCommand(GlowCommand glow, int[] path)
			{
			}
		}

		#endregion

		void IDisposable.Dispose()
		{
			// Disposing only closes the port.
			Close();
		}
	}
}
