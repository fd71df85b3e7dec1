/*
 * Describes one entry in a tree of editable properties: its kind and type, its labels, reflection
 * handles, callbacks for reading, writing and managing children, and the editor that shows it.
 * Equals compares only the parts that decide whether an existing node can be reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Mist
{
    public class PropertyNode
    {
        public NodeKind Kind;
        public Type Type;
        
        public bool DefaultExpanded;

        public PropertyNode Parent;
        
        public string OptionalName;
        public string OptionalDescription;
        public string OptionalCategory;
        
        public EnumerateChildTypesFn EnumerateChildTypes;
        public AddChildFn AddChild;
        public RemoveChildFn RemoveChild;
        public MethodInfo Method;
        public MemberInfo Member;
        public GetPropertyFn Getter;
        public SetPropertyFn Setter;
        public object CurrentValue;

        public string[] EnumeratedOptions;

        public List<PropertyNode> Children = new List<PropertyNode>();
        public ITypeEditor TypeEditor;

        public Type[] ParameterTypes;

        //Whether two nodes are equal and can be reused (editors not equal)
        public bool Equals(PropertyNode node)
        {
            // This overload does not override object.Equals, so default equality elsewhere never
            // calls it. A null node throws here.
            if (Kind != node.Kind)
                return false;
            if (Type != node.Type)
                return false;
            // MethodInfo is compared by reference. Member, Getter, Setter, CurrentValue, Parent
            // and TypeEditor are not compared at all, so nodes that differ only in these still
            // count as equal.
            if (Method != node.Method)
                return false;
            // Only the number of children is compared, not the children themselves.
            if (Children.Count != node.Children.Count)
                return false;
            if (OptionalName != node.OptionalName)
                return false;
            if (OptionalDescription != node.OptionalDescription)
                return false;
            if (OptionalCategory != node.OptionalCategory)
                return false;

            // Arrays that are the same reference skip the check. Otherwise both must be non-null
            // and match element by element: {"A","B"} equals another {"A","B"}, but null and an
            // empty array differ.
            if (EnumeratedOptions != node.EnumeratedOptions)
            {
                if (EnumeratedOptions != null && node.EnumeratedOptions != null)
                {
                    if (EnumeratedOptions.Length != node.EnumeratedOptions.Length)
                        return false;
                    for (int i = 0; i < EnumeratedOptions.Length; i++)
                        if (EnumeratedOptions[i] != node.EnumeratedOptions[i])
                            return false;
                }
                else
                {
                    return false;
                }
            }

            if (Kind == NodeKind.Enumerable)
                TypeFactory.GetInfoFromEnumerableType(Type).Enumerate();

            return true;
        }
    }
}
