using System;
using System.Collections.Generic;
using System.Linq;
using EmberLib.Glow;

namespace EmberPlusView.Model
{
	/// <summary>
	/// Observable model of a received matrix: its signals, their connections and labels. Refresh
	/// is raised whenever any of them changes, so that a view can repaint.
	/// </summary>
	[Aop.NotifyPropertyChanged]
	internal class Matrix : Element, IParameterUpdateSink
	{
		readonly List<Signal> _targets = new List<Signal>();
		readonly List<Signal> _sources = new List<Signal>();
		readonly List<LabelInfo> _labels = new List<LabelInfo>();

		public Matrix(GlowEndPoint endPoint, Element parent, GlowMatrixBase glow, int number)
			: base(endPoint, parent)
		{
			// A new matrix is assumed to have children, as a new node is, so that expanding it
			// asks the provider for its targets, sources and connections.
			HasChildren = true;
			Number = number;
			Update(glow);
		}

		public event EventHandler Refresh;

		/// <summary>
		/// The matrix type: oneToN 0, oneToOne 1, nToN 2.
		/// </summary>
		public int Type { get; private set; }

		/// <summary>
		/// Linear 0 numbers the signals 0 to count - 1; nonLinear 1 names them in the targets and
		/// sources lists.
		/// </summary>
		public int AddressingMode { get; private set; }

		public int TargetCount { get; private set; }

		public int SourceCount { get; private set; }

		/// <summary>
		/// The path of the matrix's parameters (targets .1, sources .2, crosspoints .3), or null
		/// when the matrix names none.
		/// </summary>
		public int[] ParametersBasePath { get; private set; }

		/// <summary>
		/// True when the parameters lie inline, below a child of the matrix itself.
		/// </summary>
		public bool HasInlineParameters { get; private set; }

		public IEnumerable<Signal> Targets { get { return _targets; } }

		public IEnumerable<Signal> Sources { get { return _sources; } }

		public IEnumerable<LabelInfo> Labels { get { return _labels; } }

		/// <summary>
		/// The signals are kept in order of their numbers, so the index is the place in the view.
		/// </summary>
		public Signal GetTargetByIndex(int index)
		{
			return index >= 0 && index < _targets.Count ? _targets[index] : null;
		}

		public Signal GetSourceByIndex(int index)
		{
			return index >= 0 && index < _sources.Count ? _sources[index] : null;
		}

		public Signal GetSourceByNumber(int number)
		{
			return _sources.FirstOrDefault(signal => signal.Number == number);
		}

		/// <summary>
		/// Applies a message to this matrix; absent fields leave current values as they are. A
		/// linear matrix has a present signal for every number below its counts.
		/// </summary>
		public void Update(GlowMatrixBase glow)
		{
			var identifier = glow.Identifier;
			var description = glow.Description;
			var type = glow.MatrixType;
			var addressingMode = glow.AddressingMode;
			var targetCount = glow.TargetCount;
			var sourceCount = glow.SourceCount;
			var parametersLocation = glow.ParametersLocation;
			var labels = glow.TypedLabels;

			if (identifier != null)
			{
				Identifier = identifier;
			}
			if (description != null)
			{
				Description = description;
			}
			if (type != null)
			{
				Type = type.Value;
			}
			if (addressingMode != null)
			{
				AddressingMode = addressingMode.Value;
			}
			if (targetCount != null)
			{
				TargetCount = targetCount.Value;
			}
			if (sourceCount != null)
			{
				SourceCount = sourceCount.Value;
			}
			if (parametersLocation != null)
			{
				// Inline parameters lie below the child of the matrix with the given number.
				HasInlineParameters = parametersLocation.Kind == GlowParametersLocationKind.Inline;
				ParametersBasePath = HasInlineParameters
				                     ? BuildPath().Append(parametersLocation.InlineMatrixNumber)
				                     : parametersLocation.BasePath;
			}
			if (labels != null)
			{
				_labels.Clear();
				foreach (var label in labels)
				{
					_labels.Add(new LabelInfo(label.BasePath, label.Description));
					// Label values arrive as parameters under the label's base path.
					EndPoint.RegisterParameterUpdateSink(label.BasePath, this);
				}
			}

			if (AddressingMode == GlowMatrixAddressingMode.Linear)
			{
				for (var number = 0; number < TargetCount; number++)
				{
					GetOrAddSignal(_targets, number).IsPresent = true;
				}
				for (var number = 0; number < SourceCount; number++)
				{
					GetOrAddSignal(_sources, number).IsPresent = true;
				}
			}

			var targets = glow.TypedTargets;
			if (targets != null)
			{
				foreach (var target in targets)
				{
					GetOrAddSignal(_targets, target.Number).IsPresent = true;
				}
			}

			var sources = glow.TypedSources;
			if (sources != null)
			{
				foreach (var source in sources)
				{
					GetOrAddSignal(_sources, source.Number).IsPresent = true;
				}
			}

			var connections = glow.TypedConnections;
			if (connections != null)
			{
				foreach (var connection in connections)
				{
					ApplyConnection(connection);
				}
			}

			OnRefresh();
		}

		public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
		{
			return visitor.Visit(this, state);
		}

		/// <summary>
		/// A label parameter's value becomes the label of its signal: under a label's base path,
		/// .1.n is target n and .2.n is source n.
		/// </summary>
		void IParameterUpdateSink.NotifyParameter(int[] path, GlowParameterBase glow)
		{
			var value = glow.Value;
			if (value == null || value.Type != GlowValueType.String)
			{
				return;
			}

			foreach (var label in _labels)
			{
				var basePath = label.BasePath;
				if (path.Length == basePath.Length + 2 && path.StartsWith(basePath))
				{
					var signals = path[basePath.Length] == 1 ? _targets : path[basePath.Length] == 2 ? _sources : null;
					var signal = signals != null ? signals.FirstOrDefault(s => s.Number == path[basePath.Length + 1]) : null;
					if (signal != null)
					{
						signal.Label = value.String;
						OnRefresh();
					}
				}
			}
		}

		/// <summary>
		/// Absolute sets the target's sources, connect adds to them and disconnect removes from
		/// them. A pending connection is not carried out yet and changes nothing.
		/// </summary>
		void ApplyConnection(GlowConnection connection)
		{
			if (connection.Disposition == GlowConnectionDisposition.Pending)
			{
				return;
			}

			var target = GetOrAddSignal(_targets, connection.Target);
			var sources = connection.Sources ?? new int[0];
			switch (connection.Operation ?? GlowConnectionOperation.Absolute)
			{
				case GlowConnectionOperation.Connect:
					target.ConnectedSources = target.ConnectedSources.Union(sources).ToArray();
					break;
				case GlowConnectionOperation.Disconnect:
					target.ConnectedSources = target.ConnectedSources.Except(sources).ToArray();
					break;
				default:
					target.ConnectedSources = sources;
					break;
			}
		}

		/// <summary>
		/// A signal that is not known yet is added as not present, and the indices follow the
		/// order of the numbers.
		/// </summary>
		static Signal GetOrAddSignal(List<Signal> signals, int number)
		{
			var signal = signals.FirstOrDefault(s => s.Number == number);
			if (signal == null)
			{
				signal = new Signal(number, 0);
				signals.Add(signal);
				signals.Sort((a, b) => a.Number.CompareTo(b.Number));
				for (var index = 0; index < signals.Count; index++)
				{
					signals[index].Index = index;
				}
			}
			return signal;
		}

		void OnRefresh()
		{
			var handler = Refresh;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}
}
