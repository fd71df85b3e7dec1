using System;

namespace Mist
{
  //! Attribute for designating a field, property, or method of a component
  //! that should be listed as an EditMode property for designer use.
  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
  public class PropertyAttribute : System.Attribute
  {
    public string Category;
    public string Description;
    public Type PropertyEditorType;
    /// <summary>
    /// Editors show the property expanded unless this is set to false.
    /// </summary>
    public bool Expanded = true;
  }

  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field)]
  public class NullableAttribute : System.Attribute
  {

  }


  [AttributeUsage(AttributeTargets.Enum)]
  public class PropertyEnumAttribute : System.Attribute
  {

  }
}
