/*
 * Parsed tree of serialized text. Value nodes hold raw text, and object nodes hold a type name
 * plus named and unnamed children. FlattenHierarchy lists the tree with each object before its
 * children, named children before unnamed ones, then maps each node to its position.
 */
using System.Collections.Generic;

namespace Mist
{
    public abstract class SerialNode
    {
        internal abstract void FlattenHierarchy(SerialNodes nodes);
        public SerialNodes FlattenHierarchy()
        {
            var nodes = new SerialNodes();
            FlattenHierarchy(nodes);
            // NodeToIndex.Add throws if the same node instance occurs twice in the tree.
            for (int i = 0; i < nodes.Nodes.Count; i++)
            {
                var node = nodes.Nodes[i];
                nodes.NodeToIndex.Add(node, i);
            }
            return nodes;
        }
    }

    public class ValueNode : SerialNode
    {
        public string Value;
        public object LastDeserializedValue;
        internal override void FlattenHierarchy(SerialNodes nodes)
        {
            nodes.Nodes.Add(this);
        }
    }
    
    public class ObjectNode : SerialNode
    {
        public string Type;
        public Dictionary<string, SerialNode> NamedChildren = new Dictionary<string, SerialNode>();
        public List<SerialNode> UnnamedChildren = new List<SerialNode>();
        internal override void FlattenHierarchy(SerialNodes nodes)
        {
            nodes.Nodes.Add(this);
            foreach (var child in NamedChildren.Values)
                child.FlattenHierarchy(nodes);
            foreach (var child in UnnamedChildren)
                child.FlattenHierarchy(nodes);
        }
    }
}
