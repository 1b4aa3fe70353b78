/*
 * Models one element of a Glow tree; each element knows its end point, its parent and its ordered
 * children. Visitors choose behaviour per element kind through Accept, and GlowTreeBuilder walks
 * from any element down through its children to rebuild an equivalent Glow container. Path and
 * BuildPath both climb Parent links to the root, giving a slash-joined text path and a number path
 * respectively.
 */
using System;

namespace EmberPlusView.Model
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using renriTra.Advanced;
	using EmberPlusView.Aop;
	using EmberLib.Glow;


	[NotifyPropertyChanged]
	internal abstract class Element : NotifyPropertyChanged
	{
		/// <summary>
		/// Lets a visitor such as GlowTreeBuilder choose behaviour per element kind and pass a
		/// state value through.
		/// </summary>
		public abstract TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state);


		public Element(GlowEndPoint endPoint, Element parent)
		{
			Parent = parent;
			EndPoint = endPoint;
		}


		public bool HasChildren { get; protected set; }
		public bool HasValidationErrors { get; protected set; }
		public GlowEndPoint EndPoint { get; private set; }
		public Element Parent { get; private set; }
		public IEnumerable<Element> Children { get { return _children; } }
		public int Number { get; protected set; }
		public string Identifier { get; protected set; }
		public string Description { get; protected set; }


		[IsDependentOn("Parent")]
		public bool IsRoot { get { return Parent == null; } }


		[IsDependentOn("Parent")]
		[IsDependentOn("Identifier")]
		public string Path
		{
			// Built on first read and then served from _path. It starts from this identifier,
			// prepends each ancestor's identifier until it reaches the root, then prepends the
			// root end point's path. For example, end point path P, node 'a' and parameter 'b'
			// give 'P/a/b'.
			get
			{
				if (_path == null)
				{
					var result = new LinkedList<string>(Identifier.ToEnumerable());
					
					var current = Parent;
					// The root itself contributes no identifier; only its end point path is used.
					while (!current.IsRoot)
					{
						result.AddFirst(current.Identifier);
						current = current.Parent;
					}
					result.AddFirst(current.EndPoint.Path);
					
					_path = string.Join("/", result);
				}
				
				return _path;
			}
		}


		/// <summary>
		/// The child is always added, even when flagged. A null identifier, or one equal to a
		/// sibling's when case is ignored, sets HasValidationErrors; only the duplicate case also
		/// sends a warning through the end point's port.
		/// </summary>
		public void AddChild(Element child)
		{
			if (child.Identifier == null)
			{
				child.HasValidationErrors = true;
			}
			else if (_children.Any(element => string.Compare(element.Identifier, child.Identifier, true) == 0))
			{
				var message = string.Format("Ambiguous identifier detected: '{0}'", child.Identifier);
				
				EndPoint.Port.RaiseNotification(message, UserNotificationKind.Warning);
				child.HasValidationErrors = true;
			}

			_children.Add(child);
		}


		public void ClearChildren()
		{
			_children.Clear();
		}


		/// <summary>
		/// Collects the Number of each element from this one up to, but excluding, the root,
		/// inserting at the front so the result reads root-side first. For example, root → node 1 →
		/// parameter 3 gives [1, 3] for the parameter, and the root itself gives an empty array.
		/// </summary>
		public int[] BuildPath()
		{
			var result = new LinkedList<int>();
			
			var current = this;
			while (!current.IsRoot)
			{
				result.AddFirst(current.Number);
				current = current.Parent;
			}
			
			return result.ToArray();
		}


		/// <summary>
		/// The visitor ignores state, so null is passed; the result is a Glow subtree rooted at
		/// this element.
		/// </summary>
		public GlowContainer BuildGlowTree()
		{
			var visitor = new GlowTreeBuilder();
			return Accept(visitor, null);
		}


		private ObservableCollection<Element> _children = new ObservableCollection<Element>();
		private string _path;


		/// <summary>
		/// Turns each model element into its Glow counterpart, copying only the fields that are set
		/// and recursing into children through InsertGlowChildren.
		/// </summary>
		private class GlowTreeBuilder : IElementVisitor<object, GlowContainer>
		{
			public GlowContainer Visit(Node element, object state)
			{
				var result = new GlowNode(element.Number) {Identifier = element.Identifier};

				if (!string.IsNullOrEmpty(element.Description))
					result.Description = element.Description;

				if (element.HasChildren)
					InsertGlowChildren(element, result.EnsureChildren());

				return result;
			}


			public GlowContainer Visit(Parameter element, object state)
			{
				var result = new GlowParameter(element.Number) {Identifier = element.Identifier};

				if (!string.IsNullOrEmpty(element.Description))
					result.Description = element.Description;

				if (element.Factor != null)
					result.Factor = element.Factor;

				if (!string.IsNullOrEmpty(element.Formula))
					result.SetFormula(new GlowFormulaSource(element.Formula, element.TxFormula));

				if (element.Maximum != null)
					result.Maximum = element.Maximum;

				if (element.Minimum != null)
					result.Minimum = element.Minimum;

				// Access is set only for writeable parameters; otherwise it is left unset.
				if (element.IsWriteable)
					result.Access = ParameterAccess.ReadWrite;

				// Type falls back in order: the explicit type, then Enum when an enumeration
				// exists, then the value's own type, and finally Integer.
				if (element.Type != null)
					result.Type = element.Type;
				else if (element.Enumeration != null)
					result.Type = ParameterType.Enum;
				else
					result.Type = element.Value != null ? element.Value.Type : ParameterType.Integer;

				if (element.Value != null)
					result.Value = element.Value;

				if (element.Enumeration != null)
				{
					var glowEnumeration = new GlowStringIntegerCollection(GlowTags.ParameterContents.EnumMap);

					foreach (var item in element.Enumeration)
						glowEnumeration.Insert(new GlowStringIntegerPair(GlowTags.StringIntegerCollection.StringIntegerPair, item.Key, item.Value));

					result.EnumMap = glowEnumeration;
				}
				
				if (element.StreamIdentifier != null)
					result.StreamIdentifier = element.StreamIdentifier;
				
				if (element.StreamFormat != null)
					result.StreamDescriptor = new GlowStreamDescription(GlowTags.ParameterContents.StreamDescriptor, element.StreamFormat.Value, element.StreamOffset.Value);
				
				if (element.HasChildren)
					InsertGlowChildren(element, result.EnsureChildren());

				return result;
			}


			public GlowContainer Visit(Matrix element, object state)
			{
				var result = new GlowMatrix(element.Number) {Identifier = element.Identifier};

				if (!string.IsNullOrEmpty(element.Description))
					result.Description = element.Description;

				result.AddressingMode = element.AddressingMode;
				result.SourceCount = element.SourceCount;
				result.TargetCount = element.TargetCount;
				result.MatrixType = element.Type;

				if (element.ParametersBasePath != null)
				{
					// With inline parameters only the last number of the base path is sent;
					// otherwise the whole base path is sent.
					result.ParametersLocation = element.HasInlineParameters
					                            ? new GlowParametersLocation(element.ParametersBasePath.Last())
					                            : new GlowParametersLocation(element.ParametersBasePath);
				}

				var sources = element.Sources.Select(source => new GlowSource(source.Number));
				foreach (var source in sources)
					result.EnsureSources().Insert(source);

				var targets = element.Targets.Select(target => new GlowTarget(target.Number));
				foreach (var target in targets)
					result.EnsureTargets().Insert(target);

				var labels = element.Labels.Select(label => new GlowLabel {BasePath = label.BasePath, Description = label.Description});
				foreach (var label in labels)
					result.EnsureLabels().Insert(label);

				if (element.HasChildren)
					InsertGlowChildren(element, result.EnsureChildren());

				return result;
			}


			/// <summary>
			/// The root has no number or identifier of its own; its children go straight into the
			/// root collection.
			/// </summary>
			public GlowContainer Visit(RootElement element, object state)
			{
				var result = GlowRootElementCollection.CreateRoot();
				InsertGlowChildren(element, result);
				return result;
			}


			public GlowContainer Visit(Function element, object state)
			{
				var result = new GlowFunction(element.Number) {Identifier = element.Identifier};

				if (!string.IsNullOrEmpty(element.Description))
					result.Description = element.Description;

				if (element.HasArguments)
				{
					var arguments = element.Arguments.Select(item => new GlowTupleItemDescription(item.Type) {Name = item.Name});

					foreach (var item in arguments)
						result.EnsureArguments().Insert(item);
				}

				if (element.HasResult)
				{
					var results = element.Result.Select(item => new GlowTupleItemDescription(item.Type) {Name = item.Name});

					foreach (var item in results)
						result.EnsureResult().Insert(item);
				}

				return result;
			}


			private void InsertGlowChildren(Element parent, GlowElementCollectionBase targetCollection)
			{
				// Each child dispatches back to this visitor, so the recursion follows the model
				// tree depth-first in child order.
				var children = parent.Children.Select(child => child.Accept(this, null));

				foreach (var child in children)
					targetCollection.Insert(child);
			}
		}
	}
}
