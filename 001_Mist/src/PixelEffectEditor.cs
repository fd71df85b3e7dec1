/*
 * Applies its colour at full strength only while the grid's activity runs in Editor mode. In any
 * other mode the pixel's colour is left unchanged.
 */
namespace Mist
{
    public class PixelEffectEditor : ColoredEffect
    {
        #region Indexing/Cloning/Serialization
        public PixelEffectEditor()
        {

        }

        protected override ColorMode DefaultBlendMode => ColorMode.Override;

        protected override ColorMode DefaultAlphaMode => ColorMode.Override;
        #endregion
        public override void OnColorEffect(ColorEvent e)
        {
            if (e.Grid.Activity.RunMode == ActivityMode.Editor)
            {
                ApplyColorEffect(e, 1f);
            }

        }
    }
}
