/*
 * Merges the fields of a received Ember set into a list of display entries and renders Ember
 * values as text. UpdateContentEntries matches each incoming field to existing entries by tag. It
 * updates a matching entry in place or appends a new one, so repeated updates keep one row per tag
 * and never remove rows. Leaf values become strings through the shared EmberToStringVisitor, while
 * containers become an array of one line per child built by GetChildItems.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EmberLib;
using BerLib;

namespace EmberPlusView.Model
{
    static class ContentHelpers
    {
        /// <summary>
        /// Entries are only ever updated or appended, never removed or reordered, so a field
        /// missing from a later update keeps its old entry. Each incoming field scans the whole
        /// list.
        /// </summary>
        public static void UpdateContentEntries(IList<ContentEntry> entries, EmberSet contents, Func<BerTag, string> tagToFieldName)
        {
            foreach (var content in contents)
            {
                var done = false;
                // The loop does not stop at the first match, so if several entries share a tag,
                // every one of them is updated.
                for (var j = 0; j < entries.Count; j++)
                {
                    var entry = entries[j];
                    if (content.Tag == entry.Tag)
                    {
                        if (content is EmberContainer)
                        {
                            entry.Update(BerDefinitions.GetTypeName(content.BerTypeNumber), GetChildItems(content));
                        }
                        else
                        {
                            entry.Update(BerDefinitions.GetTypeName(content.BerTypeNumber), content.Accept(EmberToStringVisitor.Instance, null));
                        }
                        done = true;
                    }
                }
                // A new tag gets its field name from the caller's mapping, which may return null
                // for tags it does not know.
                if (!done)
                {
                    ContentEntry entry;
                    if (content is EmberContainer)
                    {
                        entry = new ContentEntry(content.Tag, tagToFieldName(content.Tag), BerDefinitions.GetTypeName(content.BerTypeNumber), GetChildItems(content));
                    }
                    else
                    {
                        entry = new ContentEntry(content.Tag, tagToFieldName(content.Tag), BerDefinitions.GetTypeName(content.BerTypeNumber), content.Accept(EmberToStringVisitor.Instance, null));
                    }
                    entries.Add(entry);
                }
            }
        }

        /// <summary>
        /// Each child becomes "child | text", with the text coming from the visitor. Nested
        /// containers yield only the visitor's placeholder labels, so just one level is expanded.
        /// </summary>
        static string[] GetChildItems(EmberNode node)
        {
            return node.Select(child => string.Format("{0} | {1}", child.ToString(), child.Accept(EmberToStringVisitor.Instance, null))).ToArray();
        }
    }

    /// <summary>
    /// Turns each kind of Ember node into display text: containers, sets and sequences into fixed
    /// placeholder labels, and leaves into their value.
    /// </summary>
    class EmberToStringVisitor : EmberLib.IEmberVisitor<object, string>
    {
        /// <summary>
        /// Private, so the only instance is the shared Instance field; the visitor holds no state
        /// and ignores the state argument.
        /// </summary>
        EmberToStringVisitor()
        {
        }

        string EmberLib.IEmberVisitor<object, string>.Visit(EmberContainer node, object state)
        {
            return string.Format("<Container {0}>", BerDefinitions.GetTypeName(node.BerTypeNumber));
        }

        string EmberLib.IEmberVisitor<object, string>.Visit(EmberSet node, object state)
        {
            return "<SET>";
        }

        string EmberLib.IEmberVisitor<object, string>.Visit(EmberSequence node, object state)
        {
            return "<SEQUENCE>";
        }

        string EmberLib.IEmberVisitor<object, string>.Visit(BooleanEmberLeaf node, object state)
        {
            return node.Value.ToString();
        }

        string EmberLib.IEmberVisitor<object, string>.Visit(IntegerEmberLeaf node, object state)
        {
            return node.Value.ToString();
        }

        string EmberLib.IEmberVisitor<object, string>.Visit(LongEmberLeaf node, object state)
        {
            return node.Value.ToString();
        }

        string EmberLib.IEmberVisitor<object, string>.Visit(RealEmberLeaf node, object state)
        {
            return node.Value.ToString();
        }

        string EmberLib.IEmberVisitor<object, string>.Visit(StringEmberLeaf node, object state)
        {
            return node.Value;
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits and breaks the line after every 32nd byte
        /// (indices 31, 63, ...). For 40 bytes that is 64 digits, a line break, then 16 digits; an
        /// empty array gives an empty string.
        /// </summary>
        string EmberLib.IEmberVisitor<object, string>.Visit(OctetStringEmberLeaf node, object state)
        {
            var ret = new System.Text.StringBuilder();
            var value = node.Value;
            for (var j = 0; j < value.Length; j++)
            {
                ret.Append(value[j].ToString("X2"));

                if ((j & 0x1F) == 0x1F)
                {
                    ret.AppendLine();
                }
            }
            return ret.ToString();
        }

        /// <summary>
        /// Joins the components with dots, e.g. {1, 3, 6} becomes "1.3.6"; an empty value gives an
        /// empty string.
        /// </summary>
        string EmberLib.IEmberVisitor<object, string>.Visit(ObjectIdentifierEmberLeaf node, object state)
        {
            var ret = new System.Text.StringBuilder();
            var value = node.Value;
            for (int i = 0; i < value.Length; i++)
            {
                if (i >= 1)
                {
                    ret.Append(".");
                }
                ret.Append(value[i].ToString());
            }
            return ret.ToString();
        }

        /// <summary>
        /// Same dotted form as the object identifier above.
        /// </summary>
        string EmberLib.IEmberVisitor<object, string>.Visit(RelativeOidEmberLeaf node, object state)
        {
            var ret = new System.Text.StringBuilder();
            var value = node.Value;
            for (int i = 0; i < value.Length; i++)
            {
                if (i >= 1)
                {
                    ret.Append(".");
                }
                ret.Append(value[i].ToString());
            }
            return ret.ToString();
        }

        public static readonly EmberToStringVisitor Instance = new EmberToStringVisitor();
    }
}
