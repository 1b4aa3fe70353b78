/*
 * Holds the viewer's state for one Ember parameter and keeps it in step with received parameter
 * messages. The constructor stores the number and type, marks both real-valued limits as unset
 * with NaN and then runs Update. Update reads every field from the message and assigns only those
 * present, so partial messages leave earlier values alone. It also derives the real-valued limits
 * and merges the raw contents set into Contents via ContentHelpers. Each property setter raises a
 * change notification only when the stored value differs.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using EmberPlusView.Aop;
using EmberLib;
using EmberLib.Glow;
using BerLib;
using renriTra.Advanced;
namespace EmberPlusView.Model
{
    [NotifyPropertyChanged]
    class Parameter : Element
    {
        readonly ObservableCollection<ContentEntry> _contents = new ObservableCollection<ContentEntry>();
        bool _isSubscribed;
        EmberLib.Glow.GlowValue _value;
        string _format;
        IEnumerable<KeyValuePair<string, int>> _enumeration;
        int? _factor;
        bool _hasStream;
        int? _streamIdentifier;
        bool _isWriteable;
        GlowMinMax _minimum;
        GlowMinMax _maximum;
        int? _streamFormat;
        int? _streamOffset;
        int? _type;
        string _formula;
        string _txFormula;
        /// <summary>
        /// Real-valued copies of Minimum and Maximum; they stay NaN while no integer or real limit
        /// has arrived.
        /// </summary>
        double _asRealMinimum;
        double _asRealMaximum;

        public Parameter(GlowEndPoint endPoint, Element parent, GlowParameterBase glow, int number, int? type)
            : base(endPoint, parent)
        {
            Number = number;
            Type = type;
            // These are set before Update, so a message without limits leaves them NaN. Since NaN
            // never compares equal, these setters treat any assignment of NaN as a change.
            MinimumAsReal = double.NaN;
            MaximumAsReal = double.NaN;
            Update(glow);
        }

        /// <summary>
        /// Not touched by Update; it is only set from outside this class.
        /// </summary>
        public bool IsSubscribed
        {
            get { return _isSubscribed; }
            set
            {
                if (_isSubscribed != value)
                {
                    _isSubscribed = value;
                    OnPropertyChanged("IsSubscribed");
                }
            }
        }

        /// <summary>
        /// Unlike most setters here, this one is public, so code outside this class can also change
        /// the value. Equality is decided by Equals on GlowValue.
        /// </summary>
        public GlowValue Value
        {
            get { return _value; }
            set
            {
                if (!Equals(_value, value))
                {
                    _value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        public string Format
        {
            get { return _format; }
            private set
            {
                if (!Equals(_format, value))
                {
                    _format = value;
                    OnPropertyChanged("Format");
                }
            }
        }

        /// <summary>
        /// Update assigns a fresh array each time, and arrays compare by reference. Every message
        /// carrying an enumeration therefore raises a change, even when its items are the same.
        /// </summary>
        public IEnumerable<KeyValuePair<string, int>> Enumeration
        {
            get { return _enumeration; }
            private set
            {
                if (!Equals(_enumeration, value))
                {
                    _enumeration = value;
                    OnPropertyChanged("Enumeration");
                }
            }
        }

        public int? Factor
        {
            get { return _factor; }
            private set
            {
                if (!Equals(_factor, value))
                {
                    _factor = value;
                    OnPropertyChanged("Factor");
                }
            }
        }

        public bool HasStream
        {
            get { return _hasStream; }
            private set
            {
                if (_hasStream != value)
                {
                    _hasStream = value;
                    OnPropertyChanged("HasStream");
                }
            }
        }

        public int? StreamIdentifier
        {
            get { return _streamIdentifier; }
            private set
            {
                if (!Equals(_streamIdentifier, value))
                {
                    _streamIdentifier = value;
                    OnPropertyChanged("StreamIdentifier");
                }
            }
        }

        public bool IsWriteable
        {
            get { return _isWriteable; }
            private set
            {
                if (_isWriteable != value)
                {
                    _isWriteable = value;
                    OnPropertyChanged("IsWriteable");
                }
            }
        }


        public GlowMinMax Minimum
        {
            get { return _minimum; }
            private set
            {
                if (!Equals(_minimum, value))
                {
                    _minimum = value;
                    OnPropertyChanged("Minimum");
                }
            }
        }

        public GlowMinMax Maximum
        {
            get { return _maximum; }
            private set
            {
                if (!Equals(_maximum, value))
                {
                    _maximum = value;
                    OnPropertyChanged("Maximum");
                }
            }
        }

        public int? StreamFormat
        {
            get { return _streamFormat; }
            private set
            {
                if (!Equals(_streamFormat, value))
                {
                    _streamFormat = value;
                    OnPropertyChanged("StreamFormat");
                }
            }
        }

        public int? StreamOffset
        {
            get { return _streamOffset; }
            private set
            {
                if (!Equals(_streamOffset, value))
                {
                    _streamOffset = value;
                    OnPropertyChanged("StreamOffset");
                }
            }
        }

        public int? Type
        {
            get { return _type; }
            private set
            {
                if (!Equals(_type, value))
                {
                    _type = value;
                    OnPropertyChanged("Type");
                }
            }
        }

        public string Formula
        {
            get { return _formula; }
            private set
            {
                if (!Equals(_formula, value))
                {
                    _formula = value;
                    OnPropertyChanged("Formula");
                }
            }
        }

        public string TxFormula
        {
            get { return _txFormula; }
            private set
            {
                if (!Equals(_txFormula, value))
                {
                    _txFormula = value;
                    OnPropertyChanged("TxFormula");
                }
            }
        }

        public double MinimumAsReal
        {
            get { return _asRealMinimum; }
            private set
            {
                if (_asRealMinimum != value)
                {
                    _asRealMinimum = value;
                    OnPropertyChanged("MinimumAsReal");
                }
            }
        }

        public double MaximumAsReal
        {
            get { return _asRealMaximum; }
            private set
            {
                if (_asRealMaximum != value)
                {
                    _asRealMaximum = value;
                    OnPropertyChanged("MaximumAsReal");
                }
            }
        }

        public IEnumerable<ContentEntry> Contents
        {
            get { return _contents; }
        }

        /// <summary>
        /// True only for Integer or Real; a null Type gives false.
        /// </summary>
        [IsDependentOn("Type")]
        public bool HasNumericType
        {
            get
            {
                var type = Type;
                return (type == GlowParameterType.Integer || type == GlowParameterType.Real);
            }
        }

        /// <summary>
        /// Message values are read into locals first, and each is applied only when present, so a
        /// message carrying only a new value changes nothing else.
        /// </summary>
        public void Update(GlowParameterBase glow)
        {
            var value = glow.Value;
            var identifier = glow.Identifier;
            var description = glow.Description;
            var format = glow.Format;
            var factor = glow.Factor;
            var streamId = glow.StreamIdentifier;
            var access = glow.Access;
            var minimum = glow.Minimum;
            var maximum = glow.Maximum;
            var streamDescriptor = (GlowStreamDescription)glow.StreamDescriptor;
            var type = glow.EffectiveParameterType;
            var formula = glow.GetFormula();
            if (identifier != null)
            {
                Identifier = identifier;
            }
            if (description != null)
            {
                Description = description;
            }
            if (value != null)
            {
                Value = value;
            }
            if (format != null)
            {
                Format = format;
            }
            if (glow.HasEnumeration)
            {
                // Copied into an array, so the stored list is fixed at this point.
                Enumeration = glow.GetEnumeration().ToArray();
            }
            if (factor.HasValue)
            {
                Factor = factor;
            }
            // HasStream can only go from false to true: once a stream identifier has been seen,
            // later messages without one do not clear it.
            if (!HasStream)
            {
                HasStream = streamId.HasValue;
            }
            if (streamId.HasValue)
            {
                StreamIdentifier = streamId;
            }
            // The access field only signals that writeability is known; the value itself comes
            // from glow.IsWriteable.
            if (access.HasValue)
            {
                IsWriteable = glow.IsWriteable;
            }
            if (minimum != null)
            {
                Minimum = minimum;
                // Integer and real limits are both mirrored as double, e.g. an integer minimum of
                // -10 gives -10.0. A limit of any other type updates Minimum but leaves
                // MinimumAsReal as it was.
                if (minimum.Type == GlowParameterType.Real)
                {
                    MinimumAsReal = minimum.Real;
                }
                else if (minimum.Type == GlowParameterType.Integer)
                {
                    MinimumAsReal = minimum.Integer;
                }
            }
            if (maximum != null)
            {
                Maximum = maximum;
                // Same rule as for the minimum: a real maximum of 1.5 gives 1.5, and other types
                // leave MaximumAsReal unchanged.
                if (maximum.Type == GlowParameterType.Real)
                {
                    MaximumAsReal = maximum.Real;
                }
                else if (maximum.Type == GlowParameterType.Integer)
                {
                    MaximumAsReal = maximum.Integer;
                }
            }
            // Format and offset are taken together from the descriptor, and both are replaced
            // whenever a descriptor is present.
            if (streamDescriptor != null)
            {
                StreamFormat = streamDescriptor.Format;
                StreamOffset = streamDescriptor.Offset;
            }
            // ProviderToConsumer feeds Formula, and ConsumerToProvider feeds TxFormula.
            if (formula != null)
            {
                Formula = formula.ProviderToConsumer;
                TxFormula = formula.ConsumerToProvider;
            }
            // Without a type in the message, the type from the constructor or an earlier message
            // stays, and so does HasNumericType.
            if (type.HasValue)
            {
                Type = type;
            }

            // Besides the typed properties above, the raw contents list gets a row for every field
            // in the message's set, including tags FieldNameFromTag does not know.
            var contents = (glow[GlowTags.Parameter.Contents] as EmberSet);
            if (contents != null)
            {
                ContentHelpers.UpdateContentEntries(_contents, contents, FieldNameFromTag);
            }
            // Overwritten by every message, not only when present.
            HasValidationErrors = glow.HasValidationErrors;
        }

        /// <summary>
        /// Double dispatch: passes this Parameter to the visitor's overload for parameters.
        /// </summary>
        public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        /// <summary>
        /// Maps parameter content tags to field names for new Contents rows; any other tag gives
        /// null.
        /// </summary>
        string FieldNameFromTag(BerTag tag)
        {
            if (tag == GlowTags.ParameterContents.Identifier) { return "identifier"; }
            if (tag == GlowTags.ParameterContents.Default) { return "default"; }
            if (tag == GlowTags.ParameterContents.Description) { return "description"; }
            if (tag == GlowTags.ParameterContents.Enumeration) { return "enumeration"; }
            if (tag == GlowTags.ParameterContents.Factor) { return "factor"; }
            if (tag == GlowTags.ParameterContents.Format) { return "format"; }
            if (tag == GlowTags.ParameterContents.Formula) { return "formula"; }
            if (tag == GlowTags.ParameterContents.Type) { return "type"; }
            if (tag == GlowTags.ParameterContents.IsOnline) { return "isOnline"; }
            if (tag == GlowTags.ParameterContents.Access) { return "access"; }
            if (tag == GlowTags.ParameterContents.Maximum) { return "maximum"; }
            if (tag == GlowTags.ParameterContents.Minimum) { return "minimum"; }
            if (tag == GlowTags.ParameterContents.Step) { return "step"; }
            if (tag == GlowTags.ParameterContents.StreamIdentifier) { return "streamIdentifier"; }
            if (tag == GlowTags.ParameterContents.Value) { return "value"; }
            if (tag == GlowTags.ParameterContents.EnumMap) { return "enumMap"; }
            if (tag == GlowTags.ParameterContents.StreamDescriptor) { return "streamDescriptor"; }
            if (tag == GlowTags.ParameterContents.SchemaIdentifiers) { return "schemaIdentifiers"; }
            return null;
        }
    }
}
