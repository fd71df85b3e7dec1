/*
 * Forward searches over a flattened node list. Each search starts just after startFrom, or at the
 * start when startFrom is null, so passing the previous result back in continues the scan past it.
 */
using System.Collections.Generic;

namespace Mist
{
    public class SerialNodes
    {
        public List<SerialNode> Nodes = new List<SerialNode>();
        public Dictionary<SerialNode, int> NodeToIndex = new Dictionary<SerialNode, int>();

        public int GetNodeIndex(SerialNode node)
        {
            // Returning -1 makes the search loops start at index 0. A node that is not part of
            // this flattening throws KeyNotFoundException.
            if (node == null)
                return -1;
            return NodeToIndex[node];
        }

        public ObjectNode FindType(string type, SerialNode startFrom = null)
        {
            for (int i = GetNodeIndex(startFrom) + 1; i < Nodes.Count; i++)
            {
                var objectNode = Nodes[i] as ObjectNode;
                if (objectNode != null && objectNode.Type == type)
                    return objectNode;
            }
            return null;
        }
        
        /// <summary>
        /// Returns the named child itself rather than the object that owns it, while the scan
        /// position is taken from the object nodes it visits.
        /// </summary>
        public SerialNode FindName(string name, SerialNode startFrom = null)
        {
            for (int i = GetNodeIndex(startFrom) + 1; i < Nodes.Count; i++)
            {
                var objectNode = Nodes[i] as ObjectNode;
                SerialNode foundNode;
                if (objectNode != null && objectNode.NamedChildren.TryGetValue(name, out foundNode))
                    return foundNode;
            }
            return null;
        }
        
        /// <summary>
        /// Compares the raw stored text exactly, before any unescaping or conversion.
        /// </summary>
        public ValueNode FindValue(string value, SerialNode startFrom = null)
        {
            for (int i = GetNodeIndex(startFrom) + 1; i < Nodes.Count; i++)
            {
                var valueNode = Nodes[i] as ValueNode;
                if (valueNode != null && valueNode.Value == value)
                    return valueNode;
            }
            return null;
        }
    }
}
