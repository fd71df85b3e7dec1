/*
 * Writes an object graph as indented text. Registered objects are written as their alias, then
 * braces holding their properties and values. Primitives appear as [text], null as [], and an
 * object seen before as [id]. A stack of states, one frame per open object, decides where extra
 * line breaks go. Begin must be called before writing and End afterwards, which pops the frame and
 * flushes the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Mist
{
    public class ObjectToStream : SerialStream
    {
        StreamWriter Output;
        /// <summary>
        /// Keys compare with the objects' own Equals and GetHashCode, so two distinct objects that
        /// compare equal share one id.
        /// </summary>
        private Dictionary<object, int> SerializedObjects = new Dictionary<object, int>();
        /// <summary>
        /// Starts at -1 so the first object written gets id 0 and the next gets 1; ids follow the
        /// order objects are first written.
        /// </summary>
        private int UniqueIDCounter = -1;
        private int Indentation = 0;
        public ObjectToStream(Stream stream)
        {
            Output = new StreamWriter(stream);
        }
        
        enum SerialState
        {
            None,
            PropertyName,
            PropertyValue,
            Object
        }
        
        /// <summary>
        /// The top frame records what was last written at the current nesting level.
        /// </summary>
        private Stack<SerialState> States = new Stack<SerialState>();
        public override void Begin(object context)
        {
            base.Begin(context);
            States.Push(SerialState.None);
        }
        
        public override void End()
        {
            base.End();
            States.Pop();
            Output.Flush();
        }

        private void WriteIndentation()
        {
            for (int i = 0; i < Indentation; i++)
                Output.Write("  ");
        }

        private bool IndentedCurrentLine = false;
        /// <summary>
        /// Indentation is added only before the first text on a line.
        /// </summary>
        private void Write(string text)
        {
            if (!IndentedCurrentLine)
            {
                WriteIndentation();
                IndentedCurrentLine = true;
            }
            Output.Write(text);
        }

        private void WriteLine(string text)
        {
            Write(text + Output.NewLine);
            IndentedCurrentLine = false;
        }

        private void WriteNewLine()
        {
            Write(Output.NewLine);
            IndentedCurrentLine = false;
        }
        
        public override SerialMode Mode
        {
            get { return SerialMode.Writing; }
        }
        
        /// <summary>
        /// After a bare value at this level, an extra line break is written before the property.
        /// For example, Property("hp", 5, 0) at a fresh level writes "hp = [5]".
        /// </summary>
        public override T Property<T>(string name, T currentValue, T defaultValue)
        {
            if (States.Peek() == SerialState.Object)
                WriteNewLine();
            States.Pop();
            States.Push(SerialState.PropertyName);
            Write(name + " = ");
            WriteValue(currentValue);
            return currentValue;
        }

        /// <summary>
        /// A value following a property name stays on that name's line. A bare value following a
        /// property value gets an extra line break first. An object's alias therefore lands right
        /// after "name = ", with its opening brace on the next line.
        /// </summary>
        public override void WriteValue<T>(T currentValue)
        {
            if (States.Peek() == SerialState.PropertyName)
            {
                States.Pop();
                States.Push(SerialState.PropertyValue);
            }
            else
            {
                if (States.Peek() == SerialState.PropertyValue)
                    WriteNewLine();
                States.Pop();
                States.Push(SerialState.Object);
            }
            
            if (currentValue == null)
            {
                WriteLine("[]");
                return;
            }

            var type = currentValue.GetType();
            if (!SerializedObjects.ContainsKey(currentValue))
            {
                // Non-primitives have a type def and a serialization routine
                var serializableObject = Factory.GetSerializerForObject(currentValue);
                if (serializableObject != null)
                {
                    // The object is recorded before its contents are written, so a reference back
                    // to it from inside becomes [id] instead of an endless recursion.
                    ++UniqueIDCounter;
                    SerializedObjects.Add(currentValue, UniqueIDCounter);
                    WriteLine(Factory.GetAlias(type));
                    WriteLine("{");
                    ++Indentation;

                    // A fresh frame lets the object's first property start without the extra line
                    // break rules of the enclosing level.
                    States.Push(SerialState.None);
                    
                    // Custom Serializer Method
                    serializableObject.Serialize(this);
                        
                    AutoSerializeProperties(serializableObject);
                        
                    States.Pop();

                    --Indentation;
                    WriteLine("}");
                }
                else if (Factory.IsPrimitive(type))
                {
                    // We need special serializers to turn it back to text
                    var text = Factory.PrimitiveToString(currentValue);
                    WriteLine("[" + text + "]");
                }
                else
                    throw new Exception("A value was not able to be serialized");
            }
            else
            {
                var id = SerializedObjects[currentValue];
                WriteLine("[" + id + "]");
            }
        }
    }
}
