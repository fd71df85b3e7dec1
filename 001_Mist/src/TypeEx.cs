using System;
using System.Collections.Generic;
using System.Reflection;

namespace Mist
{
  // This class finds easy algorithms to work
  // on types, that aren't common love.
  public static class TypeEx
  {
    /// <summary>
    /// Strips the arity suffix and lists argument names. Dictionary&lt;string, int&gt; gives
    /// "Dictionary&lt;String,Int32&gt;", and an open List&lt;&gt; gives "List&lt;T&gt;".
    /// </summary>
    public static string GetFriendlyName(this Type type)
    {
      string friendlyName = type.Name;
      if (type.IsGenericType)
      {
        int iBacktick = friendlyName.IndexOf('`');
        if (iBacktick > 0)
          friendlyName = friendlyName.Remove(iBacktick);

        friendlyName += "<";
        Type[] typeParameters = type.GetGenericArguments();
        for (int i = 0; i < typeParameters.Length; ++i)
        {
          var typeParamName = typeParameters[i].Name;
          friendlyName += (i == 0 ? typeParamName : "," + typeParamName);
        }

        friendlyName += ">";
      }

      return friendlyName;
    }

    // Returns if a derived type is truly a derived type of
    // the base type.
    public static bool IsA(this Type derivedType, Type baseType)
    {
      // Argument order is reversed from IsAssignableFrom. It is true for the type itself, its base
      // classes and implemented interfaces.
      return baseType.IsAssignableFrom(derivedType);
    }

    // Returns the assembly's types; when some of them cannot be
    // loaded, only the ones that did load.
    public static Type[] GetLoadableTypes(this Assembly assembly)
    {
      try
      {
        return assembly.GetTypes();
      }
      catch (ReflectionTypeLoadException e)
      {
        return Array.FindAll(e.Types, type => type != null);
      }
    }
    
    // Returns an attribute on the given type. If the sub type has it, then
    // we return the subtype's attribute. Note that we do not consider interfaces
    // right now, and will ALWAYS return the first attribute: Explicit. Then Implicit.
    public static T GetAttribute<T>(this Type type, bool inherit = true) where T : Attribute
    {
      // Returns null when no attribute of type T is found. With inherit true, attributes on base
      // classes count.
      var attributes = type.GetCustomAttributes(typeof(T), inherit);
      if (attributes.Length > 0)
        return attributes[0] as T;

      return default(T);
    }

    // We need to be able to set and get the value of our actual variable. We only want actual
    // instance variables because they are guaranteed not to change. This mirrors what Hephaestus
    // does - we only ever want to set the value of instance variables or values of Lists.
    // Therefore, we only have to deal with Properties, Fields, and Types for now. Hopefully
    // this never changes - because I'm lazy.
    public static MemberInfo GetFieldOrProperty(this Type type, string name, BindingFlags bindingFlags)
    {
      // Check first for a field. Note that member names are case sensitive
      var field = type.GetField(name, bindingFlags);
      // bindingFlags must name Instance or Static as well as Public or NonPublic, or reflection
      // finds nothing.
      if (field != null)
      {
        return field;
      }

      // If there wasn't a field, check for a property with the given name.
      return type.GetProperty(name, bindingFlags);
    }

    /// <summary>
    /// Property values are set with no index arguments, so indexers are not supported. Any member
    /// other than a property or field throws.
    /// </summary>
    public static void SetValue(this MemberInfo member, object obj, object value)
    {
      var propInfo = member as PropertyInfo;
      if (propInfo != null)
        propInfo.SetValue(obj, value, null);
      else
      {
        var asField = member as FieldInfo;
        if (asField != null)
          asField.SetValue(obj, value);
        else
          throw new Exception("Attempting to use reflection SetValue on a " + member.GetType().Name);
      }
    }

    public static object GetValue(this MemberInfo member, object obj)
    {
      var propInfo = member as PropertyInfo;
      if (propInfo != null)
        return propInfo.GetValue(obj, null);
      else
      {
        var asField = member as FieldInfo;
        if (asField != null)
          return asField.GetValue(obj);
        else
          throw new Exception("Attempting to use reflection GetValue on a " + member.GetType().Name);
      }
    }

    /// <summary>
    /// Type that SetValue accepts and GetValue returns for this member.
    /// </summary>
    public static Type GetDeclaredType(this MemberInfo member)
    {
      var propInfo = member as PropertyInfo;
      if (propInfo != null)
        return propInfo.PropertyType;
      else
      {
        var asField = member as FieldInfo;
        if (asField != null)
          return asField.FieldType;
        else
          throw new Exception("Attempting to use reflection GetDeclaredType on a " + member.GetType().Name);
      }
    }
  }
}
