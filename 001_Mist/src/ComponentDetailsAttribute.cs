using System;

namespace Mist
{
  /// <summary>
  /// The category a component class is listed under.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class)]
  public class ComponentDetailsAttribute : Attribute
  {
    public string Category;
  }
}
