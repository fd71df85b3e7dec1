/*
 * Names five chart styles: two bar orientations, a pie, and two line variants.
 */
namespace Mist
{
  public enum ChartType
  {
    BarsVertical,
    BarsHorizontal,
    Pie,
    LineThin,
    LineArea
  }
}
