/*
 * These two components set a Sprite's Color on every space PostUpdate. ColorChanger colors its own
 * doodad, and ParentColorChanger colors its parent doodad's sprite. Because the color is reapplied
 * each PostUpdate, it replaces any color set during the update. A missing sprite or parent is
 * skipped.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
	public class ColorChanger : DoodadComponent
	{
		[Property]
		public Color Color;

		public override void Initialize()
		{
			base.Initialize();
			ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.PostUpdate, OnPostUpdate);
		}

		private void OnPostUpdate(SpaceUpdateEvent e)
		{
			var sprite = Doodad.Get<Sprite>();
			if(sprite != null)
			{
				sprite.Color = Color;
			}
		}

		// Save the doodad to disk
		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			serializer.Member("Color", ref Color, Color.White);
		}
	}
	
	public class ParentColorChanger : DoodadComponent
	{
		[Property]
		public Color Color;

		public override void Initialize()
		{
			base.Initialize();
			ConnectTo<SpaceUpdateEvent>(Space, Mist.Space.Events.PostUpdate, OnPostUpdate);
		}

		private void OnPostUpdate(SpaceUpdateEvent e)
		{
			// Parent is read on every PostUpdate, so after reparenting the color goes to the new
			// parent.
			var doodad = Doodad.Parent;

			if (doodad != null)
			{
				var sprite = doodad.Get<Sprite>();
				if(sprite != null)
				{
					sprite.Color = Color;
				}
			}
		}

		// Save the doodad to disk
		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			serializer.Member("Color", ref Color, Color.White);
		}
	}
}
