/*
 * Holds the viewer's state for one Ember node and refreshes it from each received node message.
 * The constructor sets defaults and then runs Update. Update applies only the fields the message
 * carries and merges its raw contents set into the Contents list through ContentHelpers, using
 * FieldNameFromTag to label new rows.
 */
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using EmberPlusView.Aop;
using EmberLib;
using EmberLib.Glow;
using BerLib;

namespace EmberPlusView.Model
{
    [NotifyPropertyChanged]
    class Node : Element
    {
        readonly ObservableCollection<ContentEntry> _contents = new ObservableCollection<ContentEntry>();
        bool _isOnline;

        public Node(GlowEndPoint endPoint, Element parent, GlowNodeBase glow, int number)
            : base(endPoint, parent)
        {
            // The node is assumed to have children and to be online until a message says
            // otherwise; the Update call below can then clear or overwrite these.
            HasChildren = true;
            Number = number;
            IsOnline = true;
            Update(glow);
        }

        public bool IsOnline
        {
            get { return _isOnline; }
            private set
            {
                if (_isOnline != value)
                {
                    _isOnline = value;
                    OnPropertyChanged("IsOnline");
                }
            }
        }

        public IEnumerable<ContentEntry> Contents
        {
            get { return _contents; }
        }

        public void Update(GlowNodeBase glow)
        {
            var identifier = glow.Identifier;
            var description = glow.Description;
            var isOnline = glow.IsOnline;
            // HasChildren is only reconsidered when the message has no identifier. Children
            // present set it, while a message with no children on a node whose identifier is
            // already known clears it.
            if (identifier != null)
            {
                Identifier = identifier;
            }
            else if (glow.Children != null && glow.Children.Any())
            {
                HasChildren = true;
            }
            else if (Identifier != null)
            {
                HasChildren = false;
            }

            if (description != null)
            {
                Description = description;
            }
            if (isOnline.HasValue)
            {
                IsOnline = isOnline.Value;
            }

            var contents = (glow[GlowTags.Node.Contents] as EmberSet);
            if (contents != null)
            {
                ContentHelpers.UpdateContentEntries(_contents, contents, FieldNameFromTag);
            }

            // Unlike the other fields, this is overwritten by every message.
            HasValidationErrors = glow.HasValidationErrors;
        }

        public override TResult Accept<TState, TResult>(IElementVisitor<TState, TResult> visitor, TState state)
        {
            return visitor.Visit(this, state);
        }

        /// <summary>
        /// Unknown tags give null, which becomes the field name of the new entry.
        /// </summary>
        string FieldNameFromTag(BerTag tag)
        {
            if (tag == GlowTags.NodeContents.Identifier) { return "Identifier"; }
            if (tag == GlowTags.NodeContents.Description) { return "Description"; }
            if (tag == GlowTags.NodeContents.IsRoot) { return "IsRoot"; }
            if (tag == GlowTags.NodeContents.IsOnline) { return "IsOnline"; }
            if (tag == GlowTags.NodeContents.SchemaIdentifiers) { return "schemaIdentifiers"; }
            return null;
        }
    }
}
