/*
 * Marker attribute permitted only on enum types; it carries no data.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace Mist
{
    [AttributeUsage(AttributeTargets.Enum)]
    public class SerializedEnumAttribute : Attribute
    {
    }
}
