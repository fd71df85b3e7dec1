using System.CodeDom;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Mist
{
	// A helper class storing information about a synced property on a component
	public class SyncedProperty
	{
		/// <summary>
		/// The receiving side looks up a field first and then a property, so only one of Property
		/// or Field is needed to address a member.
		/// </summary>
		public PropertyInfo Property;
		public FieldInfo Field;
		public string Name;

		public object LastValue;
	}
}
