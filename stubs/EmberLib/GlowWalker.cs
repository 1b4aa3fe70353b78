// Stand-in (replacement) for the outside Ember+ library: walks a received Glow root and hands
// each element to the callbacks with its full number path, in nested and qualified form alike.
using System.Collections.Generic;
using System.Linq;

namespace EmberLib.Glow
{
    /// <summary>
    /// Visits a Glow root (element collection, stream collection or invocation result). Each
    /// element is handed on before its children; a command gets the path of the element it is
    /// addressed to (empty for the root).
    /// </summary>
    public abstract class GlowWalker : IEmberVisitor<object, object>
    {
        protected abstract void OnCommand(GlowCommand glow, int[] path);
        protected abstract void OnNode(GlowNodeBase glow, int[] path);
        protected abstract void OnParameter(GlowParameterBase glow, int[] path);
        protected abstract void OnMatrix(GlowMatrixBase glow, int[] path);
        protected abstract void OnFunction(GlowFunctionBase glow, int[] path);
        protected abstract void OnStreamEntry(GlowStreamEntry glow);
        protected abstract void OnInvocationResult(GlowInvocationResult glow);

        /// <summary>
        /// Walks a root; the same as root.Accept(walker, null).
        /// </summary>
        public void Walk(EmberNode root)
        {
            var streamCollection = root as GlowStreamCollection;
            if (streamCollection != null)
            {
                foreach (var entry in streamCollection.StreamEntries)
                    OnStreamEntry(entry);
            }
            else if (root is GlowStreamEntry)
            {
                OnStreamEntry((GlowStreamEntry)root);
            }
            else if (root is GlowInvocationResult)
            {
                OnInvocationResult((GlowInvocationResult)root);
            }
            else if (root is GlowElementCollectionBase)
            {
                WalkElements((GlowElementCollectionBase)root, new int[0]);
            }
            else if (root is GlowElement)
            {
                WalkElement((GlowElement)root, new int[0]);
            }
        }

        void WalkElements(IEnumerable<EmberNode> elements, int[] parentPath)
        {
            foreach (var element in elements.OfType<GlowElement>().ToArray())
                WalkElement(element, parentPath);
        }

        void WalkElement(GlowElement glow, int[] parentPath)
        {
            var command = glow as GlowCommand;
            if (command != null)
            {
                OnCommand(command, parentPath);
                return;
            }

            var element = glow as GlowContentElement;
            if (element == null)
                return;

            var path = element.GetFullPath(parentPath);
            if (element is GlowNodeBase)
                OnNode((GlowNodeBase)element, path);
            else if (element is GlowParameterBase)
                OnParameter((GlowParameterBase)element, path);
            else if (element is GlowMatrixBase)
                OnMatrix((GlowMatrixBase)element, path);
            else if (element is GlowFunctionBase)
                OnFunction((GlowFunctionBase)element, path);

            var children = element.Children;
            if (children != null)
                WalkElements(children, path);
        }

        object IEmberVisitor<object, object>.Visit(EmberContainer node, object state) { Walk(node); return null; }
        object IEmberVisitor<object, object>.Visit(EmberSet node, object state) { return null; }
        object IEmberVisitor<object, object>.Visit(EmberSequence node, object state) { return null; }
        object IEmberVisitor<object, object>.Visit(BooleanEmberLeaf node, object state) { return null; }
        object IEmberVisitor<object, object>.Visit(IntegerEmberLeaf node, object state) { return null; }
        object IEmberVisitor<object, object>.Visit(LongEmberLeaf node, object state) { return null; }
        object IEmberVisitor<object, object>.Visit(RealEmberLeaf node, object state) { return null; }
        object IEmberVisitor<object, object>.Visit(StringEmberLeaf node, object state) { return null; }
        object IEmberVisitor<object, object>.Visit(OctetStringEmberLeaf node, object state) { return null; }
        object IEmberVisitor<object, object>.Visit(ObjectIdentifierEmberLeaf node, object state) { return null; }
        object IEmberVisitor<object, object>.Visit(RelativeOidEmberLeaf node, object state) { return null; }
    }
}
