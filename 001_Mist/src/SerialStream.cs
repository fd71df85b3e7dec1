/*
 * Reflection-driven base for two-way serialization, where subclasses implement Property for one
 * direction so the same Member and Property calls either write values out or read them back.
 * Serialize writes a value through ObjectToStream. Deserialization first parses text into a
 * SerialNode tree with StreamToTree, then rebuilds objects from it with TreeToObject. Types and
 * members opt in through AutoSerializeAttribute, which is looked up by reflection and cached per
 * type. Each Begin must be paired with an End, since they push and pop the context that nested
 * reads consult.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Mist
{
    public abstract class SerialStream
    {
        public abstract SerialMode Mode { get; }

        /// <summary>
        /// Per-type cache of the attribute lookup, concurrent so several threads can serialize at
        /// once; if two threads race, both compute the same value, so whichever entry is stored is
        /// correct.
        /// </summary>
        static ConcurrentDictionary<Type, bool> CanAutoSerialize = new ConcurrentDictionary<Type, bool>();
        public static bool IsAutoSerializable(Type type)
        {
            bool check;
            if (CanAutoSerialize.TryGetValue(type, out check))
                return check;

            // The lookup includes inherited attributes, so a subclass of a marked type counts as
            // auto-serializable even without its own attribute.
            if (type.GetCustomAttributes(typeof(AutoSerializeAttribute), true).Length > 0)
                check = true;
            else
                check = false;

            CanAutoSerialize.TryAdd(type, check);

            return check;
        }

        /// <summary>
        /// Matches default(T) for a runtime Type: a zeroed instance for structs, null for reference
        /// types.
        /// </summary>
        public static object GetDefaultValue(Type type)
        {
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            else
                return null;
        }

        public List<object> ContextStack = new List<object>();

        /// <summary> Handles a record serialization event. </summary>
        public abstract T Property<T>(string name, T currentValue, T defaultValue);

        /// <summary>
        /// Handles the marked members of a single level of the class hierarchy;
        /// AutoSerializeProperties calls it once per level.
        /// </summary>
        public void AutoSerializeOnlyProperties(object instance, Type type = null)
        {
            if (type == null)
                type = instance.GetType();

            if (!IsAutoSerializable(type))
                return;

            // Resolves Property on the runtime subclass so it can be closed over each member's
            // type; the argument array is reused for every member.
            var propertyFunction = GetType().GetMethod("Property");
            var parameterArray = new object[3];
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                // A member is handled at the level that declares it, or at the current level when
                // its declaring type is not auto-serializable and so skips itself; e.g. for
                // Derived : Base with both marked, a field declared on Base is skipped while
                // visiting Derived and handled while visiting Base.
                if (field.GetCustomAttributes(typeof(AutoSerializeAttribute), true).Length > 0
                    && (field.DeclaringType == type || !IsAutoSerializable(field.DeclaringType)))
                {
                    var oldValue = field.GetValue(instance);
                    var genericMethod = propertyFunction.MakeGenericMethod(new Type[] { field.FieldType });

                    parameterArray[0] = field.Name;
                    // The old value is passed as both current and default, so a reading stream
                    // that finds no entry leaves the member unchanged.
                    parameterArray[1] = oldValue;
                    parameterArray[2] = oldValue;
                    var newValue = genericMethod.Invoke(this, parameterArray);

                    field.SetValue(instance, newValue);
                }
            }
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (property.GetCustomAttributes(typeof(AutoSerializeAttribute), true).Length > 0
                    && (property.DeclaringType == type || !IsAutoSerializable(property.DeclaringType)))
                {
                    var oldValue = property.GetValue(instance);
                    var genericMethod = propertyFunction.MakeGenericMethod(new Type[] { property.PropertyType });

                    parameterArray[0] = property.Name;
                    parameterArray[1] = oldValue;
                    parameterArray[2] = oldValue;
                    var newValue = genericMethod.Invoke(this, parameterArray);

                    property.SetValue(instance, newValue);
                }
            }
        }
        public void AutoSerializeProperties(object instance)
        {
            // Walks from the runtime type up to object, most-derived level first, so members
            // declared at every level of the hierarchy are reached.
            for (var type = instance.GetType(); type != null; type = type.BaseType)
            {
                AutoSerializeOnlyProperties(instance, type);
            }
        }

        public static void Serialize<T>(T value, Stream output, SerialFlags mode = SerialFlags.None, object context = null)
        {
            SerialStream serial = null;

            // Without the Binary bit set, output goes to the text writer.
            if ((mode & SerialFlags.Binary) == 0) // IsBinary
                serial = new ObjectToStream(output);

            // Begin pushes the context for the whole write and End pops it.
            serial.Begin(context);
            serial.WriteValue(value);
            serial.End();
        }

        public static string SerializeString<T>(T value, SerialFlags mode, object context)
        {
            var memory = new MemoryStream();
            Serialize(value, memory, mode, context);
            return Encoding.UTF8.GetString(memory.ToArray());
        }

        public static SerialNode ToTreeOrNull(StreamReader input)
        {
            // Any parse failure is reported through DebugEx and returned as null, so callers treat
            // a bad stream as missing data.
            try
            {
                var streamToTree = new StreamToTree();
                return streamToTree.CreateTree(input);
            }
            catch (Exception e)
            {
                DebugEx.DoNotify("SerialStream", "Unable to deserialize the input stream: " + e.Message, NotifyMode.ShowToUsers);
                return null;
            }
        }

        public static T CreateDefaultInstance<T>(object context)
        {
            // An empty object node carrying T's alias makes TreeToObject build a fresh instance
            // through Factory; because the node has no named children, every Property call during
            // its Serialize returns its default.
            var rootNode = new ObjectNode();

            rootNode.Type = Factory.GetAlias(typeof(T));
            var reader = new TreeToObject() { Root = rootNode };
            reader.Begin(context);
            var result = reader.ReadValueRaw(default(T));
            reader.End();
            return result;
        }
        public static T Deserialize<T>(SerialNode treeRoot, T defaultValue, object context)
        {
            var reader = new TreeToObject() { Root = treeRoot };
            reader.Begin(context);
            var result = reader.ReadValueRaw(defaultValue);
            reader.End();
            return result;
        }
        public static T Deserialize<T>(StreamReader input, T defaultValue = default(T), object context = null)
        {
            var tree = ToTreeOrNull(input);
            // Unreadable input yields the caller's defaultValue, as empty input does.
            if (tree == null)
                return defaultValue;
            return Deserialize(tree, defaultValue, context);
        }

        public static T DeserializeString<T>(string input, T defaultValue, object context)
        {
            // Blank input, or input whose first character is NUL, is treated as absent rather than
            // parsed.
            if (string.IsNullOrWhiteSpace(input) || input[0] == 0)
                return defaultValue;

            return Deserialize(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(input))), defaultValue, context);
        }

        public void Member<T>(string name, ref T member, T defaultValue = default(T))
        {
            // Property's result is assigned back, so a single Member call site can serve both
            // writing and reading streams.
            member = Property(name, member, defaultValue);
        }

        /// <summary>
        /// The base versions throw; only the subclass for the matching Mode overrides them.
        /// </summary>
        public virtual void WriteValue<T>(T currentValue)
        {
            throw new Exception("This function should only be called when 'Mode' is set to 'Writing'");
        }

        public virtual T ReadValue<T>(T defaultValue = default(T))
        {
            throw new Exception("This function should only be called when 'Mode' is set to 'Reading'");
        }

        public virtual bool CanReadValue()
        {
            throw new Exception("This function should only be called when 'Mode' is set to 'Reading'");
        }

        protected virtual T ReadValueRaw<T>(T defaultValue)
        {
            throw new Exception("This function should only be called when 'Mode' is set to 'Reading'");
        }

        public virtual void Begin(object context)
        {
            // The top of ContextStack is what primitive parsing receives as its context, so Begin
            // and End calls must balance.
            ContextStack.Push(context);
        }

        public virtual void End()
        {
            ContextStack.Pop();
        }
    }
}
