/*
 * Lets fields and properties marked LocallySaved be written and read by name through
 * SerialStream.Property<T>. GetProperties reflects a type once and caches the list. Each entry
 * names a public marked member, takes its name from the type's alias plus the member's serialized
 * name, and closes the Property method over the member's type. SerializeProperties picks the write
 * or read path from the stream's mode; reading stores whatever Property returns back into the
 * member.
 */
using System;
using System.Reflection;
using System.Collections.Generic;

namespace Mist
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class LocallySaved : Attribute
    {
        /// <summary>
        /// When left null, the member's own name is used.
        /// </summary>
        public string SerializedName;
    }

    public class LocallySavedProperty
    {
        public string SerializedName;
        public MemberInfo Member;
        public MethodInfo SerializeProperty;
    }

    public static class LocallySavedDatabase
    {
        /// <summary>
        /// Per-type cache shared by every caller and guarded by a lock on the dictionary itself.
        /// </summary>
        static Dictionary<Type, List<LocallySavedProperty>> PropertyMap = new Dictionary<Type, List<LocallySavedProperty>>();

        public static void SerializeProperties(object obj, SerialStream serializer)
        {
            if (serializer.Mode == SerialMode.Writing)
                WriteProperties(obj, serializer);
            else
                ReadProperties(obj, serializer);
        }

        public static void WriteProperties(object obj, SerialStream serializer)
        {
            foreach (var property in GetProperties(obj.GetType()))
            {
                var value = property.Member.GetValue(obj);
                // The current value is passed as both the current and the default argument.
                property.SerializeProperty.Invoke(serializer, new object[]
                { 
                    property.SerializedName, value, value
                });
            }
        }

        public static void ReadProperties(object obj, SerialStream serializer)
        {
            foreach (var property in GetProperties(obj.GetType()))
            {
                var value = property.Member.GetValue(obj);
                // Because the member's present value is also the default, whatever Property
                // returns for it is written back into the member.
                value = property.SerializeProperty.Invoke(serializer, new object[]
                { 
                    property.SerializedName, value, value
                });
                property.Member.SetValue(obj, value);
            }
        }

        public static List<LocallySavedProperty> GetProperties(Type type)
        {
            // The whole lookup and build happens under the lock, so a list is never seen
            // half-filled. The list is stored before it is filled, which is safe only because the
            // lock is held throughout.
            lock (PropertyMap)
            {
                if (!PropertyMap.TryGetValue(type, out List<LocallySavedProperty> properties))
                {
                    properties = new List<LocallySavedProperty>();
                    PropertyMap.Add(type, properties);
                
                
                    var serializerAccessTemplate = typeof(SerialStream).GetMethod("Property");
                    // GetMembers without flags returns only public members, so a private field
                    // marked LocallySaved is ignored.
                    foreach (var member in type.GetMembers())
                    {
                        var serialized = member.GetCustomAttributes(typeof(LocallySaved), true) as LocallySaved[];
                        if (serialized != null && serialized.Length > 0)
                        {
                            var serializedSettings = serialized[0];
                            var property = new LocallySavedProperty();
                            property.Member = member;
                            var serializedName = serializedSettings.SerializedName ?? member.Name;
                            // The alias and name are joined with no separator: alias "Player" and
                            // member "Health" give "PlayerHealth". GetAlias throws if the type was
                            // never registered as an object type.
                            property.SerializedName = Factory.GetAlias(type) + serializedName;
                            // Closes Property<T> over the member's declared type, so reflection
                            // invokes the typed overload.
                            property.SerializeProperty = serializerAccessTemplate.MakeGenericMethod(member.GetDeclaredType());
                            
                            properties.Add(property);
                        }
                    }
                }
            
                return properties;
            }
        }
    }
}
