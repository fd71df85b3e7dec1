/*
 * Holds the global type registry that the serializer consults. Primitive types map to string
 * converters, and object types map to an alias plus a function that yields an ISerialized for an
 * instance. RegisterAll loads the .dll and .exe files beside the application, scans every loaded
 * assembly, hooks later assembly loads so their types are registered too, and finally adds
 * built-in converters for strings, vectors, rectangles, points, links and colors. Writers use
 * GetSerializerForObject, GetAlias and PrimitiveToString; readers use the alias lookups,
 * CreateObject and PrimitiveFromString. Primitive text is backslash-escaped on the way out and
 * unescaped on the way back in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Mist
{
    public static class Factory
    {
        /// <summary>
        /// Keyed by the exact type a converter handles. Entries go in through Dictionary.Add, so
        /// registering the same key twice throws.
        /// </summary>
        public static Dictionary<Type, PrimitiveBase> PrimitiveTypes = new Dictionary<Type, PrimitiveBase>();

        /// <summary>
        /// These three object tables are filled together by AddObjectType and are meant to describe
        /// the same set of types.
        /// </summary>
        public static Dictionary<string, Type> AliasToType = new Dictionary<string, Type>();
        public static Dictionary<Type, string> TypeToAlias = new Dictionary<Type, string>();
        public static Dictionary<Type, GetSerializerFn> SerializableByType = new Dictionary<Type, GetSerializerFn>();

        /// <summary>
        /// Must run only once. A second call would re-add the default primitives, and
        /// Dictionary.Add throws on the duplicate keys.
        /// </summary>
        public static void RegisterAll()
        {
            // Every file in the application's base directory is considered, and the filter below
            // decides which ones are handed to AssemblyLoader.
            foreach (var dll in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                if (!dll.EndsWith("vshost.exe")
                    && (Path.GetExtension(dll) == ".dll" || Path.GetExtension(dll) == ".exe")
                    && Path.GetFileNameWithoutExtension(dll) != "SDL2") // Known External Depends, can't Load()
                {
                    // We need to load the dependencies for the Executable here, too!
                    AssemblyLoader.Load(dll);
                }
            }

            // Register the previous, non-new Types first. Mostly needed for Native functions.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                LoadTypesFromAssembly(assembly);

            // Subscribing only after the scan keeps an assembly from being registered through both
            // paths. A double registration would make the primitive Add calls throw on duplicate
            // types.
            AppDomain.CurrentDomain.AssemblyLoad += OnAssemblyLoad;

            // Defaults go in last, after every scanned type, so they must not collide with a type
            // that scanning already registered as a primitive.
            AddDefaultPrimitives();
        }

        /// <summary>
        /// Checks run in order and the first match wins, so a type that implements ISerialized is
        /// never treated as auto-serializable or as an enum. Aliases are the bare type.Name, so two
        /// scanned types with the same name in different namespaces share one alias, and the one
        /// scanned later wins.
        /// </summary>
        private static void LoadTypesFromAssembly(Assembly assembly)
        {
            foreach (Type type in assembly.GetLoadableTypes())
            {
                if (typeof(ISerialized).IsAssignableFrom(type))
                {
                    // The instance serializes itself, so the adapter is just a cast.
                    AddObjectType(type, type.Name, (obj) => obj as ISerialized);
                }
                else if (SerialStream.IsAutoSerializable(type))
                {
                    // Auto-serializable types get a fresh wrapper around the instance on each
                    // request.
                    AddObjectType(type, type.Name, (obj) => new DummyISerialized() { Instance = obj });
                }
                else if (type.IsPrimitive)
                {
                    // Make a PrimitiveCSharp if it is a valid Engine Primitive shim
                    PrimitiveBase primitive = (PrimitiveBase)Activator.CreateInstance(typeof(PrimitiveCSharp<>).MakeGenericType(type));
                    // CLR primitives such as int or float hold plain values, so their parsed text
                    // can be reused between reads.
                    primitive.AllowCaching = true;
                    AddPrimitiveType(primitive);
                }
                else if (type.GetCustomAttributes(typeof(SerializedEnumAttribute), true).Length > 0)
                {
                    // Do enum load here!
                    AddEnumType(type);
                }
            }
        }

        /// <summary>
        /// Runs for each assembly loaded after RegisterAll has subscribed.
        /// </summary>
        private static void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            LoadTypesFromAssembly(args.LoadedAssembly);
        }

        /// <summary>
        /// Matches the exact key only; a subclass or implementing type of a registered key is not
        /// found.
        /// </summary>
        public static bool IsPrimitive(Type type)
        {
            return PrimitiveTypes.ContainsKey(type);
        }

        /// <summary>
        /// Unregistered types report false, and so do registered converters that left AllowCaching
        /// unset, such as the DoodadLink one.
        /// </summary>
        public static bool IsAllowedToCache(Type type)
        {
            PrimitiveBase result;
            if (!PrimitiveTypes.TryGetValue(type, out result))
                return false;
            
            return result.AllowCaching;
        }

        /// <summary>
        /// Looks up by the runtime type, while the overload below looks up by alias text.
        /// </summary>
        public static bool IsObjectTypeSerializable(Type type)
        {
            return SerializableByType.ContainsKey(type);
        }
        
        public static bool IsObjectTypeSerializable(string typeName)
        {
            return AliasToType.ContainsKey(typeName);
        }
        
        /// <summary>
        /// Returns null for an unknown alias instead of throwing, unlike CreateObject and GetAlias.
        /// </summary>
        public static Type GetTypeFromAlias(string typeName)
        {
            Type result;
            AliasToType.TryGetValue(typeName, out result);
            return result;
        }

        /// <summary>
        /// Needs a non-null object, because it looks up obj.GetType(). Returning null for an
        /// unregistered type is what lets ObjectToStream.WriteValue fall through to the primitive
        /// path.
        /// </summary>
        public static ISerialized GetSerializerForObject(object obj)
        {
            var type = obj.GetType();
            if (SerializableByType.ContainsKey(type))
                return SerializableByType[type](obj);
            else
                return null;
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown alias. Construction goes through Creator, so
        /// a replaced Creator also affects every read that builds objects by alias.
        /// </summary>
        public static object CreateObject(string typeName)
        {
            return Creator(AliasToType[typeName]);
        }
        
        /// <summary>
        /// Throws for a type that was never registered through AddObjectType.
        /// </summary>
        public static string GetAlias(Type type)
        {
            return TypeToAlias[type];
        }

        /// <summary>
        /// Replaceable construction hook. The default needs a public parameterless constructor on
        /// reference types.
        /// </summary>
        public static CustomCreateFn Creator = DefaultCreator;
        public static object DefaultCreator(Type type)
        {
            return Activator.CreateInstance(type);
        }
        
        /// <summary>
        /// Looks up the converter by the value's runtime type, not by T. This lets a boxed call
        /// still find the right converter: WriteValue&lt;object&gt; with a Vector2 finds
        /// Primitive&lt;Vector2&gt;, which is not a Primitive&lt;object&gt;, so the boxed
        /// conversion is used. A null value throws at GetType.
        /// </summary>
        public static string PrimitiveToString<T>(T primitive)
        {
            var type = primitive.GetType();
            var primitiveSerializer = PrimitiveTypes[type];
            var existingPrimitive = primitiveSerializer as Primitive<T>;
            if (existingPrimitive != null)
                return AddSlashes(existingPrimitive.ConvertToString(primitive));
            else
                return AddSlashes(primitiveSerializer.ConvertToStringBoxed(primitive));
        }

        /// <summary>
        /// Unlike PrimitiveToString, this takes the converter key as an explicit type, because
        /// there is no value to inspect yet. The text is unescaped before any converter sees it.
        /// </summary>
        public static T PrimitiveFromString<T>(Type type, string value, T defaultValue = default(T), object context = null)
        {
            var primitiveSerializer = PrimitiveTypes[type];
            var existingPrimitive = primitiveSerializer as Primitive<T>;
            value = StripSlashes(value);
            if (existingPrimitive != null)
                return existingPrimitive.ConvertFromString(value, defaultValue, context);
            else
                return (T)primitiveSerializer.ConvertFromStringBoxed(value, defaultValue, context);
        }

        /// <summary>
        /// The enum is registered as a primitive, so its values are written as bracketed text
        /// rather than as objects.
        /// </summary>
        public static void AddEnumType(Type type)
        {
            PrimitiveBase primitive = (PrimitiveBase)Activator.CreateInstance(typeof(PrimitiveEnum<>).MakeGenericType(type));
            primitive.AllowCaching = true;
            AddPrimitiveType(primitive);
        }

        // usage: AddCollectionType<List<Food>, Food>("vector");
        public static void AddCollectionType<CollectionType, ElementType>(string alias)
            where CollectionType : System.Collections.Generic.ICollection<ElementType>
        {
            // The first registration of an alias wins here, unlike AddObjectType, which
            // overwrites.
            if (AliasToType.ContainsKey(alias))
                return;
            
            // Each write wraps the instance in a new CollectionSerializer, so element order
            // follows the collection's enumeration.
            AddObjectType(typeof(CollectionType), alias, (obj) =>
                    new CollectionSerializer<ElementType>() { Collection = (ICollection<ElementType>)obj });
        }

        public static void AddPrimitiveType(PrimitiveBase primitive)
        {
            // Takes the first generic argument of the converter's own class, so Primitive<Vector2>
            // is keyed by Vector2. A converter whose class has no generic arguments makes the
            // index throw.
            var typeParam = primitive.GetType().GetGenericArguments()[0];
            AddPrimitiveTypeInterface(primitive, typeParam);
        }

        /// <summary>
        /// Can key a converter under an interface or any other type, not just its own type
        /// argument. A duplicate key throws.
        /// </summary>
        public static void AddPrimitiveTypeInterface(PrimitiveBase primitive, Type interfaceType)
        {
            PrimitiveTypes.Add(interfaceType, primitive);
        }

        /// <summary>
        /// Does nothing if the type is absent. Calling it first is the way to replace a converter,
        /// since adding throws on duplicates.
        /// </summary>
        public static void RemovePrimitiveType(Type type)
        {
            PrimitiveTypes.Remove(type);
        }

        public static void AddObjectType(Type type, string name, GetSerializerFn serializer)
        {
            // Replacing an alias here does not remove the earlier type's entries in TypeToAlias or
            // SerializableByType.
            TypeToAlias[type] = name; // Just overwrite, no fancy conflict checking.
            AliasToType[name] = type; // Just overwrite, no fancy conflict checking.
            SerializableByType[type] = serializer; // Just overwrite, no fancy conflict checking.
        }
        
        /// <summary>
        /// Registers converters for string and engine value types that are not CLR primitives and
        /// so were not picked up by the scan.
        /// </summary>
        private static void AddDefaultPrimitives()
        {
            // Primitive Types
            AddPrimitiveType(new Primitive<string>()
            {
                AllowCaching = true,
                ConvertToString = (value) => value,
                ConvertFromString = (value, defaultValue, context) => value
            });

            // Components are written with invariant culture, so the decimal mark is always '.' and
            // never collides with the comma separator. For example, (1.5, -2) becomes "1.5, -2".
            AddPrimitiveType(new Primitive<Vector2>()
            {
                AllowCaching = true,
                ConvertToString = (val) => 
                    val.X.ToString(CultureInfo.InvariantCulture) + ", " + 
                    val.Y.ToString(CultureInfo.InvariantCulture),
                ConvertFromString = (value, defaultValue, context) => 
                {
                    // Empty pieces are dropped, so "1,,2" still gives two segments. A
                    // whitespace-only piece is not empty, so "1, ,2" gives three segments and
                    // falls back to the default.
                    var segments = value.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
                    // A wrong component count returns the caller's default value whole.
                    if (segments.Length == 2)
                    {
                        var result = new Vector2();
                        // A component that fails to parse is set to 0 by TryParse instead of
                        // falling back to the default, so "1.5, abc" reads as (1.5, 0).
                        Single.TryParse(segments[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.X);
                        Single.TryParse(segments[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.Y);
                        return result;
                    }
                    return defaultValue;
                }
            });
            
            // Same format as Vector2 with three components. Exactly three segments are required.
            AddPrimitiveType(new Primitive<Vector3>()
            {
                AllowCaching = true,
                ConvertToString = (val) => 
                    val.X.ToString(CultureInfo.InvariantCulture) + ", " + 
                    val.Y.ToString(CultureInfo.InvariantCulture) + ", " +
                    val.Z.ToString(CultureInfo.InvariantCulture),
                ConvertFromString = (value, defaultValue, context) => 
                {
                    var segments = value.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
                    if (segments.Length == 3)
                    {
                        var result = new Vector3();
                        Single.TryParse(segments[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.X);
                        Single.TryParse(segments[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.Y);
                        Single.TryParse(segments[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.Z);
                        return result;
                    }
                    return defaultValue;
                }
            });
            
            // Four components, in X, Y, Z, W order.
            AddPrimitiveType(new Primitive<Vector4>()
            {
                AllowCaching = true,
                ConvertToString = (val) => 
                    val.X.ToString(CultureInfo.InvariantCulture) + ", " + 
                    val.Y.ToString(CultureInfo.InvariantCulture) + ", " +
                    val.Z.ToString(CultureInfo.InvariantCulture) + ", " +
                    val.W.ToString(CultureInfo.InvariantCulture),
                ConvertFromString = (value, defaultValue, context) => 
                {
                    var segments = value.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
                    if (segments.Length == 4)
                    {
                        var result = new Vector4();
                        Single.TryParse(segments[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.X);
                        Single.TryParse(segments[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.Y);
                        Single.TryParse(segments[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.Z);
                        Single.TryParse(segments[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.W);
                        return result;
                    }
                    return defaultValue;
                }
            });
            
            // Stored as the raw X, Y, Z, W fields, not as angles, so the values are not normalised
            // on read.
            AddPrimitiveType(new Primitive<Quaternion>()
            {
                AllowCaching = true,
                ConvertToString = (val) => 
                    val.X.ToString(CultureInfo.InvariantCulture) + ", " + 
                    val.Y.ToString(CultureInfo.InvariantCulture) + ", " +
                    val.Z.ToString(CultureInfo.InvariantCulture) + ", " +
                    val.W.ToString(CultureInfo.InvariantCulture),
                ConvertFromString = (value, defaultValue, context) => 
                {
                    var segments = value.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
                    if (segments.Length == 4)
                    {
                        var result = new Quaternion();
                        Single.TryParse(segments[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.X);
                        Single.TryParse(segments[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.Y);
                        Single.TryParse(segments[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.Z);
                        Single.TryParse(segments[3].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result.W);
                        return result;
                    }
                    return defaultValue;
                }
            });
            
            // Written as X, Y, Width, Height. NumberStyles.Integer rejects decimals, so "1.5"
            // reads as 0.
            AddPrimitiveType(new Primitive<Rectangle>()
            {
                AllowCaching = true,
                ConvertToString = (val) => 
                    val.X.ToString(CultureInfo.InvariantCulture) + ", " + 
                    val.Y.ToString(CultureInfo.InvariantCulture) + ", " +
                    val.Width.ToString(CultureInfo.InvariantCulture) + ", " +
                    val.Height.ToString(CultureInfo.InvariantCulture),
                ConvertFromString = (value, defaultValue, context) => 
                {
                    var segments = value.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
                    if (segments.Length == 4)
                    {
                        var result = new Rectangle();
                        Int32.TryParse(segments[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.X);
                        Int32.TryParse(segments[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.Y);
                        Int32.TryParse(segments[2].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.Width);
                        Int32.TryParse(segments[3].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.Height);
                        return result;
                    }
                    return defaultValue;
                }
            });
            
            // Same two-integer format as IntVec2.
            AddPrimitiveType(new Primitive<Point>()
            {
                AllowCaching = true,
                ConvertToString = (val) => 
                    val.X.ToString(CultureInfo.InvariantCulture) + ", " + 
                    val.Y.ToString(CultureInfo.InvariantCulture),
                ConvertFromString = (value, defaultValue, context) => 
                {
                    var segments = value.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
                    if (segments.Length == 2)
                    {
                        var result = new Point();
                        Int32.TryParse(segments[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.X);
                        Int32.TryParse(segments[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.Y);
                        return result;
                    }
                    return defaultValue;
                }
            });

            // Two integers in X, Y order, parsed with the same rules as Point.
            AddPrimitiveType(new Primitive<IntVec2>()
            {
                AllowCaching = true,
                ConvertToString = (val) => 
                    val.X.ToString(CultureInfo.InvariantCulture) + ", " + 
                    val.Y.ToString(CultureInfo.InvariantCulture),
                ConvertFromString = (value, defaultValue, context) => 
                {
                    var segments = value.Split(new string[] {","}, StringSplitOptions.RemoveEmptyEntries);
                    if (segments.Length == 2)
                    {
                        var result = new IntVec2();
                        Int32.TryParse(segments[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.X);
                        Int32.TryParse(segments[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result.Y);
                        return result;
                    }
                    return defaultValue;
                }
            });

            // Not cached: each read makes a link that resolves from the doodad being read.
            AddPrimitiveType(new Primitive<DoodadLink>()
            {
                ConvertToString = (val) => val.Path,
                ConvertFromString = (value, defaultValue, context) => new DoodadLink(context as Doodad, value)
            });

            // Formatting and parsing are delegated entirely to ColorEx, and the default value is
            // passed through to it.
            AddPrimitiveType(new Primitive<Color>()
            {
                AllowCaching = true,
                ConvertToString = (value) => ColorEx.ConvertToString(value),
                ConvertFromString = (value, defaultValue, context) => ColorEx.ConvertFromString(value, defaultValue)
            });
        }
        
        /// <summary>
        /// Backslashes are doubled first. If this step ran later, the backslashes introduced by the
        /// other replacements would be doubled as well. For example, a tab becomes the two
        /// characters \t.
        /// </summary>
        private static string AddSlashes(string input)
        {
            if (input == null)
                return null;
            input = Regex.Replace(input, @"[\\]", @"\\");
            input = Regex.Replace(input, @"[\u0000]", @"\0");
            input = Regex.Replace(input, @"[\a]", @"\a");
            input = Regex.Replace(input, @"[\b]", @"\b");
            input = Regex.Replace(input, @"[\t]", @"\t");
            input = Regex.Replace(input, @"[\n]", @"\n");
            input = Regex.Replace(input, @"[\v]", @"\v");
            input = Regex.Replace(input, @"[\f]", @"\f");
            input = Regex.Replace(input, @"[\r]", @"\r");
            // A literal ']' becomes \e. Values are written between square brackets, so an
            // unescaped ']' would end the value early.
            input = Regex.Replace(input, @"[]]", @"\e");
            return input;
        }

        /// <summary>
        /// Expects non-null text. Backslash sequences outside the listed letters are left as they
        /// are.
        /// </summary>
        private static string StripSlashes(string input)
        {
            // Escapes are read in a single pass, so "\\n" in escaped text comes back as a backslash
            // followed by n rather than a newline.
            input = Regex.Replace(input, @"\\([\\0abtnvfre])", m =>
            {
                switch (m.Groups[1].Value[0])
                {
                    case '0': return "\u0000";
                    case 'a': return "\a";
                    case 'b': return "\b";
                    case 't': return "\t";
                    case 'n': return "\n";
                    case 'v': return "\v";
                    case 'f': return "\f";
                    case 'r': return "\r";
                    // Restores the ']' that AddSlashes escaped.
                    case 'e': return "]";
                    // Only a backslash reaches this branch, so \\ becomes a single backslash.
                    default: return m.Groups[1].Value;
                }
            });
            return input;
        }
    }
}
