/*
 * A metadata composition attached to a resource. When reading, it takes the resource and
 * identifier from the MetaDataSerializationContext on top of the serializer's context stack, then
 * handles its own flags before the base composition. MetaDataComponent recovers its owning
 * MetaData from the last entry of that stack whenever it is serialized.
 */
namespace Mist
{
    public class MetaData : Composition
    {
        public bool ReadOnly { get; internal set; }
        public Resource Resource { get; internal set; }
        public ResourceIdentifier Identifier { get; internal set; }

        public bool IgnoreUnusedAsset = false;

        public override void Serialize(SerialStream serializer)
        {
            if (serializer.Mode == SerialMode.Reading)
            {
                // Precondition for reading: the top context must be a
                // MetaDataSerializationContext, otherwise the cast throws.
                MetaDataSerializationContext context = (MetaDataSerializationContext)serializer.ContextStack.Peek();
                Resource = context.Resource;
                Identifier = context.Identifier;
            }

            ReadOnly = serializer.Property("ReadOnly", ReadOnly, false);
            serializer.Member("IgnoreUnusedAsset", ref IgnoreUnusedAsset, false);
            base.Serialize(serializer);
        }
    }

    public class MetaDataSerializationContext
    {
        public Resource Resource;
        public ResourceIdentifier Identifier;
    }

    public class MetaDataComponent : Component
    {
        public MetaData MetaData { get { return (MetaData)Owner; } }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);
            // Runs in both read and write modes after the base members; the last context entry
            // must be a MetaData, or the cast throws.
            Owner = (MetaData)serializer.ContextStack[serializer.ContextStack.Count - 1];
        }
    }
}
