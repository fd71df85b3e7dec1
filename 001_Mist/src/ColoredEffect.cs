/*
 * Adds a serialized Color to StandardEffect so subclasses can apply it with just an intensity;
 * overriding DefaultColor changes its default from white.
 */
using Microsoft.Xna.Framework;

namespace Mist
{
	public abstract class ColoredEffect : StandardEffect
	{
		[Property]
		public Color Color;

		protected virtual Color DefaultColor { get { return Color.White; } }

		protected void ApplyColorEffect(ColorEvent e, float customIntensity)
		{
			ApplyColorEffect(e, Color, customIntensity);
		}
		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);

			serializer.Member("Color", ref Color, DefaultColor);
		}
	}
}
