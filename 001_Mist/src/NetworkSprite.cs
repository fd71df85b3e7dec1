/*
 * Tints its doodad's sprite with a configurable color, translucent white by default, but only in
 * levels that have LevelMeta marking networking as unsupported.
 */
using Lidgren.Network;
using Microsoft.Xna.Framework;
using Steamworks;

namespace Mist
{
	[AutoSerialize]
	[Dependency(typeof(Sprite))]
	public class NetworkSprite : DoodadComponent
	{
		[Property]
		[AutoSerialize]
		public Color Color = new Color(1.0f, 1.0f, 1.0f, 0.55f);

		public override void Initialize()
		{
			base.Initialize();

			var meta = this.Space.Archetype.Value.Meta.Get<LevelMeta>();
			if (meta != null && meta.SupportsNetworking == false)
			{
				var sprite = this.Owner.Get<Sprite>();
				if (sprite != null)
					sprite.PostColor = this.Color;
			}
		}
	}
}
