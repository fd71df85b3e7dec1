/*
 * Item metadata on a resource: icon, inventory limits, display name and visibility. Serialization
 * defaults are 100000 max items and a stack size of 5000.
 */
namespace Mist
{
  public class ItemMeta : MetaDataComponent
  {
    [Property]
    public IHandle<IDisplay2DResource> Icon;
    [Property]
    public int MaxItemsInInventory;
    [Property]
    public int DefaultStackSize;

    [Property]
    public string CustomName;

    [Property]
    public bool UserVisible;

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      serializer.Member("CustomName", ref CustomName, string.Empty);
      serializer.Member("UserVisible", ref UserVisible, true);
      // These three go through serializer.Property and are reassigned from its result, while
      // CustomName and UserVisible are bound by reference.
      Icon = serializer.Property("Icon", Icon, PixelAssets.DefaultPixelIcon);
      MaxItemsInInventory = serializer.Property("MaxItemsInInventory", MaxItemsInInventory, 100000);
      DefaultStackSize = serializer.Property("DefaultStackSize", DefaultStackSize, 5000);
    }
  }
}
