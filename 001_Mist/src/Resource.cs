/*
 * Base for loaded resources. Construction creates a handle of the type chosen for the concrete
 * subclass and hands it to the identifier currently being loaded, so a resource must be
 * constructed while that load stack has an entry.
 */
using System;

namespace Mist
{
	public abstract class Resource : IHandleable<Resource>
	{
		public ResourceIdentifier Identifier;
		public MetaData Meta = new MetaData();

		public Resource()
		{
			var type = HandleEx.GetStandardHandleType(GetType());
			Handle = (IHandle<Resource>)Activator.CreateInstance(type, this);
			ResourceIdentifier.CurrentlyLoadingIdentifier.Value.Peek().LoadedValue = Handle;
		}

		public IHandle<Resource> Handle
		{
			get;
			private set;
		}

		[Property]
		public string ContentName { get { return Identifier.FullLibraryName; } }
		[Property]
		public string FullPath { get { return Identifier.File.FullName; } }
	}

	public abstract class DirectDataResource : Resource, ISerialized
	{
		public abstract void Serialize(SerialStream serializer);
	}
}
