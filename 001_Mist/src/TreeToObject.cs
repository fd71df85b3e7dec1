/*
 * Rebuilds objects from a parsed SerialNode tree as the reading side of SerialStream. A stack of
 * NodeInfo tracks the node being read and, for object nodes, how many unnamed children have been
 * consumed. Property descends into a named child and ReadValue into the next unnamed one, and each
 * pops back when it is done. Object nodes are created through Factory from their type name and
 * then filled by their serializer calling back into this reader, so the walk recurses down the
 * tree. Root must be set before Begin.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Mist
{
    public class TreeToObject : SerialStream
    {
        class NodeInfo
        {
            public SerialNode Node;
            /// <summary>
            /// Cursor into UnnamedChildren that advances with successive ReadValue calls.
            /// </summary>
            public int CurrentUnnamedChild;
        }
        Stack<NodeInfo> Nodes = new Stack<NodeInfo>();
        public SerialNode Root;

        public override SerialMode Mode { get { return SerialMode.Reading; } }

        public override void Begin(object context)
        {
            base.Begin(context);

            var node = new NodeInfo();
            node.Node = Root;
            node.CurrentUnnamedChild = 0;
            Nodes.Push(node);
        }
        public override void End()
        {
            base.End();
            Nodes.Pop();
            // Clearing leaves the node stack empty, so the reader can be begun again.
            Nodes.Clear();
        }
        public override T Property<T>(string name, T currentValue, T defaultValue)
        {
            var node = Nodes.Peek().Node as ObjectNode;
            if (node == null) // Happens if this is the root object and we're calling Member on it
                return defaultValue;

            SerialNode subnode = null;
            // A missing name yields defaultValue, so absent entries fall back to whatever the
            // caller supplied.
            if (node.NamedChildren.TryGetValue(name, out subnode) == true)
            {
                var nodeInfo = new NodeInfo();
                nodeInfo.Node = subnode;
                nodeInfo.CurrentUnnamedChild = 0;
                Nodes.Push(nodeInfo);
                var value = ReadValueRaw(defaultValue);
                Nodes.Pop();
                return value;
            }

            return defaultValue;
        }

        public override T ReadValue<T>(T defaultValue)
        {
            var nodeInfo = Nodes.Peek();
            var node = nodeInfo.Node as ObjectNode;
            // Unnamed children are consumed in order; past the last one the default is returned.
            if (nodeInfo.CurrentUnnamedChild >= node.UnnamedChildren.Count)
                return defaultValue;

            var subnode = node.UnnamedChildren[nodeInfo.CurrentUnnamedChild];
            nodeInfo.CurrentUnnamedChild++;

            var newNodeInfo = new NodeInfo();
            newNodeInfo.Node = subnode;
            newNodeInfo.CurrentUnnamedChild = 0;
            Nodes.Push(newNodeInfo);
            var value = ReadValueRaw(defaultValue);
            Nodes.Pop();
            return value;
        }

        public override bool CanReadValue()
        {
            var nodeInfo = Nodes.Peek();
            var node = nodeInfo.Node as ObjectNode;
            // Value nodes have no children, so this is false whenever a ValueNode is on top.
            return node != null && nodeInfo.CurrentUnnamedChild < node.UnnamedChildren.Count;
        }

        T InternalCreateAndSerialize<T>(ObjectNode objectNode)
        {
            T result = (T)Factory.CreateObject(objectNode.Type);
            var serializableObject = Factory.GetSerializerForObject(result);
            // The serializer's own Serialize runs first, then its AutoSerialize-marked members are
            // read, both against the current node.
            serializableObject.Serialize(this);
            AutoSerializeProperties(serializableObject);
            return result;
        }

        protected override T ReadValueRaw<T>(T defaultValue)
        {
            var type = typeof(T);

            var nodeInfo = Nodes.Peek();
            var valueNode = nodeInfo.Node as ValueNode;
            var objectNode = nodeInfo.Node as ObjectNode;
            if (valueNode != null)
            {
                // Once a value node holds a cached result, that result is returned as is and
                // parsing is skipped.
                if (valueNode.LastDeserializedValue != null)
                    return (T)valueNode.LastDeserializedValue;

                if (Factory.IsPrimitive(type))
                {
                    T returnValue = defaultValue;
                    // When BadState.ShouldCrash is set, parse errors propagate; otherwise they are
                    // reported to BadState and defaultValue is kept.
                    if (BadState.ShouldCrash)
                        returnValue = Factory.PrimitiveFromString<T>(type, valueNode.Value, defaultValue, ContextStack.Peek());
                    else
                    {
                        try { returnValue = Factory.PrimitiveFromString<T>(type, valueNode.Value, defaultValue, ContextStack.Peek()); }
                        catch (Exception exception) { BadState.TriggerBadState(exception, type.Name, valueNode.Value); }
                    }
                    if (Factory.IsAllowedToCache(type))
                        valueNode.LastDeserializedValue = returnValue;
                    return returnValue;
                }
                else
                {
                    // A value node can only fill a primitive type; every other type gets
                    // defaultValue.
                    if (Factory.IsObjectTypeSerializable(type) == false)
                        return defaultValue;
                    return defaultValue;
                }
            }
            else if (objectNode != null)
            {
                if (Factory.IsObjectTypeSerializable(objectNode.Type))
                {
                    T output = defaultValue;
                    if (BadState.ShouldCrash)
                        output = InternalCreateAndSerialize<T>(objectNode);
                    else
                    {
                        try { output = InternalCreateAndSerialize<T>(objectNode); }
                        catch (Exception exception) { BadState.TriggerBadState(exception, objectNode.Type); }
                    }

                    // For a value-type T, the result is passed through Convert.ChangeType to its
                    // own runtime type before it is returned.
                    if (typeof(T).IsValueType)
                        output = (T)Convert.ChangeType(output, output.GetType());

                    return output;
                }
                else
                {
                    return defaultValue;
                }
            }
            else
            {
                throw new Exception("The node should have been one or the other, this is just here for checking");
            }
        }
    }
}
