/*
 * Builds a PropertyNode tree for an object by reflection, for use by the property grid.
 * GetPropertyTree creates an expandable root, and PopulateMembers walks the object's methods,
 * fields and properties (instance and static, public and non-public) that pass the supplied check.
 * Methods become method leaves, and each field or property goes to AddObjectBranch with getter and
 * setter closures bound to that member. AddObjectBranch turns [Flags] enums into one boolean node
 * per single-bit value. Other types become primitive leaves, option lists or expandable nodes, and
 * a node is recursed into only when its current value is non-null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Mist
{
	public class GeneralPropertyProvider : IPropertyProvider
	{
		public virtual PropertyNode GetPropertyTree(PropertyProviderInfo info)
		{
			// The root has no Member, Getter or Parent; its children are read from
			// info.RootObject.
			var rootNode = new PropertyNode();
			rootNode.Kind = NodeKind.Expandable;

			PopulateMembers(rootNode, info.RootObject, info.IsMemberValid);
			return rootNode;
		}

		static void SetNameDescriptionCategory(PropertyNode node, MemberInfo member)
		{
			node.OptionalName = member.Name;

			// Other annotations overwrite previous ones if they don't exist
			foreach(PropertyAttribute attrib in member.GetCustomAttributes(typeof(PropertyAttribute), true))
			{
				// When several PropertyAttributes are present, DefaultExpanded comes from the last
				// one, while category and description come from the first one that supplies a
				// non-null value.
				node.DefaultExpanded = attrib.Expanded;
				if (node.OptionalCategory == null)
					node.OptionalCategory = attrib.Category;
				if (node.OptionalDescription == null)
					node.OptionalDescription = attrib.Description;
			}
		}

		/// <summary>
		/// Adds one boolean node per enum value that is a power of two, directly under parent. For
		/// values None=0, A=1, B=2, AB=3, only A and B get nodes: 0 is skipped and log2(3)≈1.58 is
		/// not whole. Negative values give NaN, which never equals its rounding, so they are
		/// skipped too.
		/// </summary>
		void AddFlags(PropertyNode parent, MemberInfo member, Type type, GetPropertyFn getter, SetPropertyFn setter)
		{
			foreach (object val in Enum.GetValues(type))
			{
				int flag = (int)val;
				if (flag == 0)
					continue;

				// Let us kill two birds with one stone, check if this value is a power of 2,
				// because enum flags should be powers of 2.
				double l = Math.Log(flag, 2);
				if (l != Math.Round(l))
					continue;

				var n = new PropertyNode();
				n.Member = member;
				n.Kind = NodeKind.Primitive;
				n.Parent = parent;
				SetNameDescriptionCategory(n, member);

				// Overwrite
				n.OptionalName = Enum.GetName(type, val);

				n.Type = typeof(bool);	// We create a boolean editor
				// Reads the whole enum value and tests one bit; with a current value of 5 and flag
				// 4, the box shows true.
				n.Getter = (obj) => { return ((int)getter(obj) & flag) != 0 ? true : false; };
				// Read-modify-write of the whole value: from 5, clearing flag 4 stores 1, and
				// setting flag 2 stores 7.
				n.Setter = (obj, value) =>
				{ 
					bool set = (bool)value;
					int current = (int)getter(obj);

					if (set)
						setter(obj, current | flag);
					else
						setter(obj, current & ~flag);
				};
				parent.Children.Add(n);
			}
		}

		protected void AddObjectBranch(PropertyNode parent, MemberInfo member, Type type, object parentObject, GetPropertyFn getter, SetPropertyFn setter, PropertyCheckFn memberCheck)
		{
			// Read once here, only to decide below whether the branch gets children.
			object obj = getter(parentObject);

			// Check for flags first
			if(type.IsEnum)
			{
				if(type.GetCustomAttributes(typeof(FlagsAttribute), true).Length > 0)
				{
					// Flags enums return here, so the enum itself gets no node of its own; its bit
					// nodes sit beside the other members.
					AddFlags(parent, member, type, getter, setter);
					return;
				}
			}

			var n = new PropertyNode();
			n.Member = member;

			// If this object is a primitive, it is a leaf
			if (TypeFactory.IsPrimitive(type))
				 n.Kind = NodeKind.Primitive;
			// Check if its an enumeratable
			else if(TypeFactory.IsEnumerable(type))
			{
				n.Kind = NodeKind.Enumerable;
				n.EnumeratedOptions = TypeFactory.GetInfoFromEnumerableType(type).Enumerate();
			}
			// Otherwise we continue with this object
			else 
				n.Kind = NodeKind.Expandable;

			// Set the parent
			n.Parent = parent;
			SetNameDescriptionCategory(n, member);

			n.Type = type;
			n.Getter = getter;
			n.Setter = setter;
			parent.Children.Add(n);
			
			// If the object is a collection, we generate 'add' buttons 
			Type collectionType = type.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(ICollection<>));

			// A null value still gets a node, but it gets no children.
			if (obj != null)
			{
				if (collectionType != null)
				{
					// A collection is made expandable even if it was classified as primitive or
					// enumerable above.
					n.Kind = NodeKind.Expandable;

					// It's not null if its a collection
					Type[] collectionTypeargs = collectionType.GetGenericArguments();
					// Creates a default element through Activator, so the element type needs a
					// parameterless constructor, and calls Add on the owner passed in.
					n.AddChild = (owner, enumeratedIndex) =>
					{
						object value = Activator.CreateInstance(collectionTypeargs[0]);
						collectionType.GetMethod("Add").Invoke(owner, new object[] { value });
					};

					// Add all of the children
					PopulateMembers(n, obj, memberCheck);
				}
				else
				{
					PopulateMembers(n, obj, memberCheck);
				}
			}
		}

		protected void AddMethodLeaf(PropertyNode parent, MethodInfo method)
		{
			var n = new PropertyNode();
			n.Kind = NodeKind.Method;
			n.Parent = parent;
			SetNameDescriptionCategory(n, method);
			n.Method = method;
			parent.Children.Add(n);
		}

		protected void PopulateCollection(PropertyNode current, Type type, Type collectionType, object value)
		{
		}

		/// <summary>
		/// obj must be non-null. Methods are added first, then fields, then properties.
		/// </summary>
		protected void PopulateMembers(PropertyNode current, object obj, PropertyCheckFn memberCheck)
		{
			Type type = obj.GetType();
			foreach (MethodInfo member in type.GetMethods(DefaultFlags))
			{
				if (!memberCheck(member))
					continue;

				AddMethodLeaf(current, member);
			}

			foreach (FieldInfo member in type.GetFields(DefaultFlags))
			{
				if (!memberCheck(member))
					continue;

				// Each getter and setter closure uses the member of its own iteration.
				var local_member = member;
				// An exception while building a field's branch drops that field and leaves no node
				// for it. Properties have no such guard, so an exception from a property getter
				// reaches the caller.
				try
				{
					AddObjectBranch(current, member, member.FieldType, obj, (owner) => { return local_member.GetValue(owner); }, (owner, value) => { local_member.SetValue(owner, value); }, memberCheck);
				}
				catch
				{
				}
			}

			foreach (PropertyInfo member in type.GetProperties(DefaultFlags))
			{
				if (!memberCheck(member))
					continue;

				// Note: get property and set property dont account for indexed properties
				var local_member = member;
				// Indexed properties are read with null index arguments. A property without a set
				// method silently ignores writes.
				AddObjectBranch(current, member, member.PropertyType, obj, (owner) => { return local_member.GetValue(owner, null); }, 
					(owner, value) => { if (local_member.GetSetMethod() != null) local_member.SetValue(owner, value, null); }, memberCheck);
			}
		}

		/// <summary>
		/// Includes static and non-public members, so the member check passed to PopulateMembers is
		/// what narrows the result.
		/// </summary>
		const BindingFlags DefaultFlags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
	}
}
