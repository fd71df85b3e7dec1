/*
 * When a doodad that has an Inventory starts colliding, the pickup offers its Amount of a resource
 * to that inventory. It keeps whatever was not taken, shows floating text with the item's name,
 * plays a sound, and destroys itself once nothing is left. PixelPickup sets the resource from a
 * pixel archetype, and doing so also swaps the sprite to the item's icon.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
  [Dependency(typeof(Collider))]
  [Dependency(typeof(Sprite))]
  public class ItemPickup : DoodadComponent
  {
    [Property, LocallySaved] public int Amount;
    [Property, LocallySaved] public bool IsInfinite;
    [Property] public IHandle<ISoundResource> PickupSound;

    IHandle<Resource> InternalResourceToPutInInventory;
    public IHandle<Resource> ResourceToPutInInventory
    {
      get { return InternalResourceToPutInInventory; }
      // Null values and resources without ItemMeta are ignored, leaving the previous resource and
      // sprite in place.
      set
      {
        if (value == null)
          return;
        var itemMeta = value.Value.Meta.Get<ItemMeta>();
        if (itemMeta != null)
        {
          InternalResourceToPutInInventory = value;
          Owner.Get<Sprite>().Source = itemMeta.Icon;
        }
      }
    }

    public override void Initialize()
    {
      base.Initialize();
      ConnectToSelf(Collider.Events.CollisionStarted, OnCollisionStarted);

      // With no resource set, the pickup hands over its own archetype.
      if (ResourceToPutInInventory == null)
        ResourceToPutInInventory = Doodad.Archetype;
    }

    void OnCollisionStarted(CollisionEvent e)
    {
      var inventory = e.OtherDoodad.Get<Inventory>();
      if (inventory != null)
      {
        var newStackCount = inventory.AddItem(ResourceToPutInInventory, Amount, IsInfinite);
        // AddItem returns what it could not store. Example: with Amount 10, if the inventory takes
        // 7 then 3 remain, the text and sound play, and the pickup stays.
        if (newStackCount == Amount)
          return; // no amount added, cancel. user may want it.

        // handle removal
        Amount = newStackCount;

        // create floating text
        var floatingText = Space.Create(PixelAssets.FloatingText);
        var transform = floatingText.Get<Transform2D>();
        var myTransform = Owner.Get<Transform2D>();
        transform.WorldPosition = myTransform.WorldPosition;
        TextArea area = floatingText.Get<TextArea>();
        string name = string.Empty;
        var itemMeta = ResourceToPutInInventory.Value.Meta.Get<ItemMeta>();
        if (itemMeta != null)
          name = itemMeta.CustomName;
        else
          name = "Pickup!";
        area.Text = name;

        // play sound
        var soundSpace = Space.Get<SoundSpace>();
        if(soundSpace != null && PickupSound != null)
          soundSpace.PlayAt(PickupSound, new Vector3(myTransform.WorldPosition, myTransform.ZValue));

        // The pickup is destroyed only when the inventory took everything.
        if (newStackCount == 0)
          Owner.Destroy();

      }
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);

      serializer.Member("Amount", ref Amount, -1);
      serializer.Member("IsInfinite", ref IsInfinite, true);
      serializer.Member("PickupSound", ref PickupSound, null);
    }
  }

  [Dependency(typeof(ItemPickup))]
  public class PixelPickup : DoodadComponent
  {
    IHandle<CloneableResource<Pixel>> InternalPixelType;
    [Property, LocallySaved]
    public IHandle<CloneableResource<Pixel>> PixelType
    {
      get { return InternalPixelType; }
      set 
      {
        // A null value is stored here but leaves ItemPickup's resource unchanged.
        InternalPixelType = value;
        if(value != null)
          Owner.Get<ItemPickup>().ResourceToPutInInventory = value;
      }
    }

    public override void Serialize(SerialStream serializer)
    {
      base.Serialize(serializer);
      PixelType = serializer.Property("PixelType", PixelType, null);
    }

  }
}
