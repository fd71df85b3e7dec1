using System;
using System.Reflection;

namespace Mist
{
  // This struct is a complete member chain. If only the type and member name was cached, we could not
  // set the value of the field even after resolving to the type. To change the actual value of the field,
  // we need to cache the field and the instance together to conveniently re-set the value. This is encapsulated
  // within this struct.
  public struct MemberInstance
  {
    // The variable we cache. We cache the property instead of the
    // variable in case the getter changes
    public Type DeclaredType;
    public MemberInfo Member;
    public object Instance;

    /// <summary>
    /// Looks the name up on the runtime type of instance, and a field wins over a property of the
    /// same name. A null instance or missing member leaves IsValid false.
    /// </summary>
    public MemberInstance(object instance, string name, BindingFlags bindingFlags)
    {
      //Set null on null instance
      if (instance == null)
      {
        DeclaredType = null;
        Member = null;
        Instance = null;
        return;
      }

      var type = instance.GetType();

      //Get the field or property
      Member = TypeEx.GetFieldOrProperty(type, name, bindingFlags);

      //If we found the member, set up all other properties
      if (Member != null)
        DeclaredType = Member.GetDeclaredType();
      else
        DeclaredType = null;

      Instance = instance;
    }

    public bool IsValid
    {
      get
      {
        return (DeclaredType != null) &&
               (Instance != null) &&
               (Member != null);
      }
    }

    /// <summary>
    /// Check IsValid first, since a null Member throws here.
    /// </summary>
    public void SetValue(object value)
    {
      Member.SetValue(Instance, value);
    }

    public object GetValue()
    {
      return Member.GetValue(Instance);
    }
  }
}
