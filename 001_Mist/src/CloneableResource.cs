/*
 * Keeps a serialized data tree that can be deserialized again and again into new objects, each
 * given the resource's handle as its archetype. The context carries that handle into
 * deserialization and is cleared afterwards. Instances can optionally be tracked through weak
 * references.
 */
using System.Collections.Generic;

namespace Mist
{
	public class CloneableResourceContext<CreatedType> where CreatedType : class, ISerialized, IFromDataResource<CreatedType>
	{
		public IHandle<CloneableResource<CreatedType>> Archetype;
	}

	public class CloneableResource<CreatedType> : Resource where CreatedType : class, ISerialized, IFromDataResource<CreatedType>
	{
		public SerialNode DataTree;
		internal List<Weak<CreatedType>> AllInstances;

		public CloneableResource(bool trackInstances)
		{
			if (trackInstances)
			{
				AllInstances = new List<Weak<CreatedType>>();
			}
		}

		public CreatedType CreateInstance(CloneableResourceContext<CreatedType> context)
		{
			var archetype = (IHandle<CloneableResource<CreatedType>>)Handle;
			context.Archetype = archetype;
			var instance = SerialStream.Deserialize<CreatedType>(DataTree, null, context);
			if (instance != null)
			{
				if (AllInstances != null)
				{
					AllInstances.Add(new Weak<CreatedType>(instance));
				}
				instance.Archetype = archetype;
			}
			else
			{
				DebugEx.DoNotify("Assets", "Unable to instantiate an instance of '" + context.Archetype.Value.ContentName + "'", NotifyMode.ShowToUsers);
			}
			// Cleared after each call so that a reused context does not carry this handle into a
			// later deserialization.
			context.Archetype = null;
			return instance;
		}
	}
}
