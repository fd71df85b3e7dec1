using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Mist
{
   /// <summary>
   /// Static class that defines all the methods for creating types
   /// </summary>
   public static class TypeFactory
   {
      /// <summary>
      /// A map of guids of primitive types to their type infos
      /// </summary>
      private static Dictionary<long, PrimitiveTypeInfo> GuidToPrimitiveInfo = new Dictionary<long, PrimitiveTypeInfo>();
      /// <summary>
      /// A map of serializable types to their type infos
      /// </summary>
      private static Dictionary<Type, PrimitiveTypeInfo> TypeToPrimitiveInfo = new Dictionary<Type, PrimitiveTypeInfo>();
      /// <summary>
      /// A map of enumerable types ot their enumerable type infos
      /// </summary>
      private static Dictionary<Type, EnumerableTypeInfo> TypeToEnumerableInfo = new Dictionary<Type, EnumerableTypeInfo>();

      /// <summary>
      /// A function that returns all the options of evaluating an enumeration
      /// </summary>
      public delegate String[] EnumerateOptionsFn();

      /// <summary>
      /// A function that creates a type from a binary stream
      /// </summary>
      public delegate Object FromBinaryFn(BinaryReader reader);

      /// <summary>
      /// A function that writes a type to a binary stream
      /// </summary>
      public delegate void ToBinaryFn(BinaryWriter writer, Object value);

      /// <summary>
      /// A function that creates an enumerable type from an index
      /// </summary>
      public delegate Object FromIndexFn(int index);

      /// <summary>
      /// A function that turns an enumerable type into an index
      /// </summary>
      public delegate int ToIndexFn(Object enumerableValue);

      /// <summary>
      /// Type info for a single type
      /// </summary>
      public class PrimitiveTypeInfo
      {
         public FromBinaryFn FromBinary = null;
         public ToBinaryFn   ToBinary   = null;
         public Type         Type       = null;
         public long         Guid       = 0;
      }

      /// <summary>
      /// Type info for enumerable types
      /// </summary>
      public class EnumerableTypeInfo
      {
         public FromIndexFn       FromIndex  = null;
         public ToIndexFn         ToIndex    = null;
         public EnumerateOptionsFn Enumerate = null;
         public Type              Type       = null;
      }

      /// <summary>
      /// Static constructor, registers all common types into the dictionaries
      /// </summary>
      static TypeFactory()
      {
         // Add all loaded types
         Assembly[] loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
         // Runs inside the static constructor, so every enum marked with PropertyEnumAttribute in
         // an assembly already loaded is registered before any caller can use the factory.
         foreach (Assembly assembly in loadedAssemblies)
         {
            // A duplicate registration or a non-enum type carrying the attribute throws here,
            // which fails the static constructor and makes the whole TypeFactory unusable.
            LoadTypesFromAssembly(assembly);
         }

         // Add on assembly
         AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;

         // Register common types
         RegisterCommonTypes();
      }

      /// <summary>
      /// When an assembly has been loaded, specifically scans for enumerable types and registers them
      /// </summary> 
      static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
      {
         // Assemblies loaded later get the same scan, so their marked enums become enumerable
         // without any explicit registration call.
         LoadTypesFromAssembly(args.LoadedAssembly);
      }

      /// <summary>
      /// Finds enum types defined in the assembly and registers them to be serializable
      /// </summary>
      static void LoadTypesFromAssembly(Assembly assembly)
      {
         // GetTypes throws ReflectionTypeLoadException when any type in the assembly cannot be
         // loaded; GetLoadableTypes then gives only the types that did load.
         Type[] types = assembly.GetLoadableTypes();
         foreach (Type type in types)
         {
            // The inherit flag is passed as true, so the attribute may come from the type or from
            // a base type.
            object[] attributes = type.GetCustomAttributes(typeof(PropertyEnumAttribute), true);

            if (attributes.Length != 0)
            {
               RegisterEnumType(type);
            }
         }
      }

      /// <summary>
      /// Registers a new primitive type with the type factory
      /// </summary>
      public static void RegisterPrimitiveType(Type type, FromBinaryFn from, ToBinaryFn to)
      {
         RegisterPrimitiveTypeAs(type, type.Name, from, to);
      }

      /// <summary>
      /// Rgisters a new primitive type's alias with the type factory
      /// </summary>
      public static void RegisterPrimitiveTypeAs(Type type, String name, FromBinaryFn from, ToBinaryFn to)
      {
         if (!TypeToPrimitiveInfo.ContainsKey(type))
         {
            // The guid is derived only from the name, so two types registered under the same alias
            // collide, and the second Add into GuidToPrimitiveInfo throws. Renaming a type or
            // alias changes its guid and breaks reading data written earlier.
            long guid = Extensions.HashString(name);
            PrimitiveTypeInfo info = new PrimitiveTypeInfo()
            {
               FromBinary = from,
               ToBinary = to,
               Type = type,
               Guid = guid,
            };

            // Both maps are filled together so lookups by type and by guid always find the same
            // info object.
            TypeToPrimitiveInfo.Add(type, info);
            // TypeToPrimitiveInfo has already been updated when this Add throws on a guid
            // collision, leaving the type half registered.
            GuidToPrimitiveInfo.Add(guid, info);
         }
         else
         {
            throw new Exception(String.Format("The type {0} was already registered", type));
         }
      }

      /// <summary>
      /// Registers a new enumerable type with the type factory
      /// </summary>
      public static void RegisterEnumerableType(Type type, EnumerateOptionsFn enumerate, FromIndexFn from, ToIndexFn to)
      {
         // This check looks in the primitive map, not the enumerable map. Registering the same
         // enum twice therefore reaches Dictionary.Add below and throws ArgumentException instead
         // of this message.
         if (!TypeToPrimitiveInfo.ContainsKey(type))
         {
            EnumerableTypeInfo info = new EnumerableTypeInfo()
            {
               FromIndex = from,
               ToIndex = to,
               Enumerate = enumerate,
               Type = type
            };

            TypeToEnumerableInfo.Add(type, info);
         }
         else
         {
            throw new Exception(String.Format("The type {0} was already registered", type));
         }
      }

      /// <summary>
      /// Registers an enum type with the type factory, the enum type may not be a bit flags type
      /// </summary>
      public static void RegisterEnumType(Type type)
      {
         if (!type.IsEnum)
         {
            throw new Exception("Attempted to register non-enum type as an enum in the TypeFactory");
         }

         // Flags enums are rejected because combined values such as A|B have no entry in
         // GetValues, so the index mapping below could not represent them.
         Object[] attributes = type.GetCustomAttributes(typeof(FlagsAttribute), true);
         if (attributes.Length != 0)
         {
            throw new Exception("You should not attempt to register flags enums as enumerable types in the TypeFactory");
         }

         RegisterEnumerableType(
           type,
           () =>
           {
              return Enum.GetNames(type);
           },
           (int index) => 
           {
              // The index is a position in declaration-value order from GetValues, not the numeric
              // enum value. For enum { A = 5, B = 9 }, index 1 gives B.
              return Enum.GetValues(type).GetValue(index);
           },
           (Object value) => 
           {
              Array values = Enum.GetValues(type);
              // This is a linear search over the values, giving the inverse of the index mapping
              // above. An enum with duplicate numeric values always resolves to the first
              // position.
              for (int i = 0; i < values.Length; ++i)
              {
                 if (value.Equals(values.GetValue(i)))
                 {
                    return i;
                 }
              }

              throw new Exception("Unable to find enum value");
           }
         );
      }

      /// <summary>
      /// Returns if the type is serializable or not
      /// </summary>
      public static bool IsPrimitive(Type type)
      {
         return TypeToPrimitiveInfo.ContainsKey(type);
      }

      /// <summary>
      /// Returns the type info from the serializable type
      /// </summary>
      public static PrimitiveTypeInfo GetInfoFromPrimitiveType(Type type)
      {
         // Throws KeyNotFoundException for an unregistered type. Check IsPrimitive first.
         return TypeToPrimitiveInfo[type];
      }

      /// <summary>
      /// Returns the type info from the type guid
      /// </summary>
      public static PrimitiveTypeInfo GetInfoFromPrimitiveGuid(long guid)
      {
         // Throws KeyNotFoundException when the stream holds a guid with no registered type, for
         // example data written by a build that registered more types.
         return GuidToPrimitiveInfo[guid];
      }

      /// <summary>
      /// Returns if a type is enumerable
      /// </summary>
      public static bool IsEnumerable(Type type)
      {
         return TypeToEnumerableInfo.ContainsKey(type);
      }

      /// <summary>
      /// Returns the enumerable from the serializable type
      /// </summary>
      public static EnumerableTypeInfo GetInfoFromEnumerableType(Type type)
      {
         return TypeToEnumerableInfo[type];
      }

      /// <summary>
      /// Writes a dynamic type's guid and then the actual type to a binary writer
      /// </summary>
      public static void WritePrimitiveDynamic(this BinaryWriter writer, Object value)
      {
         // A null value throws here, so a null string cannot go through the dynamic path even
         // though the string writer maps null to empty.
         Type valueType = value.GetType();

         PrimitiveTypeInfo info = TypeFactory.GetInfoFromPrimitiveType(valueType);
         // The layout is an 8-byte guid followed by the type's own payload. ReadPrimitiveDynamic
         // reads in exactly this order.
         writer.Write(info.Guid);
         info.ToBinary(writer, value);
      }

      /// <summary>
      /// Reads a type guid from a dynamic object and interprets the type guid as a type, returning the dynamic object
      /// </summary>
      public static Object ReadPrimitiveDynamic(this BinaryReader reader)
      {
         long guid = reader.ReadInt64();
         PrimitiveTypeInfo info = TypeFactory.GetInfoFromPrimitiveGuid(guid);
         return info.FromBinary(reader);
      }

      /// <summary>
      /// Registers common types, such as a int, bool, string, vector, etc.
      /// </summary>
      static void RegisterCommonTypes()
      {
         // Register common types
         RegisterPrimitiveType(typeof(Boolean),
           (BinaryReader reader) => 
           {
             return reader.ReadBoolean();
           },
           (BinaryWriter writer, Object value) => 
           {
             writer.Write((Boolean)value);
           }
         );

         // Register common value types
         RegisterPrimitiveType(typeof(Byte),
           (BinaryReader reader) =>
           {
              return reader.ReadByte();
           },
           (BinaryWriter writer, Object value) => 
           {
              writer.Write((Byte)value);
           }
         );

         // Register common value types
         RegisterPrimitiveType(typeof(SByte),
           (BinaryReader reader) =>
           {
              return reader.ReadSByte();
           },
           (BinaryWriter writer, Object value) => 
           {
              writer.Write((SByte)value);
           }
         );

         RegisterPrimitiveType(typeof(UInt16),
           (BinaryReader reader) =>
           {
              return reader.ReadUInt16();
           },
           (BinaryWriter writer, Object value) =>
           {
              writer.Write((UInt16)value);
           }
         );

         RegisterPrimitiveType(typeof(Int16),
           (BinaryReader reader) =>
           {
              return reader.ReadInt16();
           },
           (BinaryWriter writer, Object value) =>
           {
              writer.Write((Int16)value);
           }
         );

         RegisterPrimitiveType(typeof(UInt32),
           (BinaryReader reader) =>
           {
              return reader.ReadUInt32();
           },
           (BinaryWriter writer, Object value) => 
           {
              writer.Write((UInt32)value);
           }
         );

         RegisterPrimitiveType(typeof(Int32),
           (BinaryReader reader) => 
           {
              return reader.ReadInt32();
           },
           (BinaryWriter writer, Object value) => 
           {
              writer.Write((Int32)value);
           }
         );

         RegisterPrimitiveType(typeof(UInt64),
           (BinaryReader reader) => 
           {
              return reader.ReadUInt64();
           },
           (BinaryWriter writer, Object value) =>
           {
              writer.Write((UInt64)value);
           }
         );

         RegisterPrimitiveType(typeof(Int64),
           (BinaryReader reader) =>
           {
              return reader.ReadInt64();
           },
           (BinaryWriter writer, Object value) => 
           {
              writer.Write((Int64)value);
           }
         );

         RegisterPrimitiveType(typeof(Single),
           (BinaryReader reader) =>
           {
              return reader.ReadSingle();
           },
           (BinaryWriter writer, Object value) =>
           {
              writer.Write((Single)value);
           }
         );

         RegisterPrimitiveType(typeof(double),
           (BinaryReader reader) =>
           {
              return reader.ReadDouble();
           },
           (BinaryWriter writer, Object value) =>
           {
              writer.Write((double)value);
           }
         );

         // Register common reference types
         RegisterPrimitiveType(typeof(String),
           (BinaryReader reader) =>
           {
              return reader.ReadString();
           },
           (BinaryWriter writer, Object value) => 
           {
              if (value == null)
              {
                 // Null is written as an empty string, so a null reads back as "" and not as null.
                 value = String.Empty;
              }

              writer.Write((String)value);
           }
         );
         RegisterPrimitiveType(typeof(Char),
           (BinaryReader reader) => 
           {
              return reader.ReadChar();
           },
           (BinaryWriter writer, Object value) => 
           {
              writer.Write((Char)value);
           }
         );
         RegisterPrimitiveType(typeof(Microsoft.Xna.Framework.Vector2),
           (BinaryReader reader) =>
           {
              // C# evaluates arguments left to right, so X is read before Y, matching the write
              // order below. The same holds for every multi-field reader here.
              return new Microsoft.Xna.Framework.Vector2(reader.ReadSingle(), reader.ReadSingle());
           },
           (BinaryWriter writer, Object value) =>
           {
              Microsoft.Xna.Framework.Vector2 vec = (Microsoft.Xna.Framework.Vector2)value;
              writer.Write(vec.X);
              writer.Write(vec.Y);
           }
         );
         RegisterPrimitiveType(typeof(Microsoft.Xna.Framework.Vector3),
           (BinaryReader reader) =>
           {
              return new Microsoft.Xna.Framework.Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
           },
           (BinaryWriter writer, Object value) =>
           {
              Microsoft.Xna.Framework.Vector3 vec = (Microsoft.Xna.Framework.Vector3)value;
              writer.Write(vec.X);
              writer.Write(vec.Y);
              writer.Write(vec.Z);
           }
         );
         RegisterPrimitiveType(typeof(Microsoft.Xna.Framework.Vector4),
           (BinaryReader reader) =>
           {
              return new Microsoft.Xna.Framework.Vector4(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
           },
           (BinaryWriter writer, Object value) =>
           {
              Microsoft.Xna.Framework.Vector4 vec = (Microsoft.Xna.Framework.Vector4)value;
              writer.Write(vec.X);
              writer.Write(vec.Y);
              writer.Write(vec.Z);
              writer.Write(vec.W);
           }
         );
         RegisterPrimitiveType(typeof(Microsoft.Xna.Framework.Quaternion),
           (BinaryReader reader) =>
           {
              return new Microsoft.Xna.Framework.Quaternion(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
           },
           (BinaryWriter writer, Object value) =>
           {
              Microsoft.Xna.Framework.Quaternion vec = (Microsoft.Xna.Framework.Quaternion)value;
              writer.Write(vec.X);
              writer.Write(vec.Y);
              writer.Write(vec.Z);
              writer.Write(vec.W);
           }
         );
         RegisterPrimitiveType(typeof(Microsoft.Xna.Framework.Point),
           (BinaryReader reader) =>
           {
              return new Microsoft.Xna.Framework.Point(reader.ReadInt32(), reader.ReadInt32());
           },
           (BinaryWriter writer, Object value) =>
           {
              Microsoft.Xna.Framework.Point vec = (Microsoft.Xna.Framework.Point)value;
              writer.Write(vec.X);
              writer.Write(vec.Y);
           }
         );
         RegisterPrimitiveType(typeof(Microsoft.Xna.Framework.Rectangle), 
           (BinaryReader reader) =>
           {
              // The fields are stored as X, Y, Width, Height, not as corner coordinates.
              return new Microsoft.Xna.Framework.Rectangle(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
           },
           (BinaryWriter writer, Object value) =>
           {
              Microsoft.Xna.Framework.Rectangle vec = (Microsoft.Xna.Framework.Rectangle)value;
              writer.Write(vec.X);
              writer.Write(vec.Y);
              writer.Write(vec.Width);
              writer.Write(vec.Height);
           }
         );

         RegisterPrimitiveType(typeof(Microsoft.Xna.Framework.Color),
           (BinaryReader reader) =>
           {
              // Channel order on disk is R, G, B, A, one byte each.
              return new Microsoft.Xna.Framework.Color(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
           },
           (BinaryWriter writer, Object value) =>
           {
              Microsoft.Xna.Framework.Color vec = (Microsoft.Xna.Framework.Color)value;
              writer.Write(vec.R);
              writer.Write(vec.G);
              writer.Write(vec.B);
              writer.Write(vec.A);
           }
         );
      }
   }
}
