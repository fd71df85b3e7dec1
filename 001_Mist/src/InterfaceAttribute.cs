/*
 * Names an extra type that ComposerManager registers a class under, so lookups by that type find
 * it. It can be repeated.
 */
using System;

namespace Mist
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public class InterfaceAttribute : Attribute
    {
        public Type InterfaceType;

        public InterfaceAttribute(Type interfaceType)
        {
            this.InterfaceType = interfaceType;
        }
    }
}
