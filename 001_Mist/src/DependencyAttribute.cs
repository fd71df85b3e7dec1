/*
 * Marks a class or interface as relying on another type. It can be applied several times.
 */
using System;

namespace Mist
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public Type DependsOn;

        public DependencyAttribute(Type dependsOn)
        {
            this.DependsOn = dependsOn;
        }
    }
}
