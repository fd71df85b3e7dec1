// Stands in for the XNA 4.0 API (FNA): the Media namespace, which the code imports but does not use.
namespace Microsoft.Xna.Framework.Media
{
  public enum MediaState { Stopped, Playing, Paused }
}
