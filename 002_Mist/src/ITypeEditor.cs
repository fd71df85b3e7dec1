using System;
using System.Windows;

namespace Mist
{
    /// <summary>
    /// A class can be the default editor for several types; IntegerEditor uses this for every
    /// integer type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DefaultEditorForTypeAttribute : Attribute
    {
        public Type Type;
    }

    public interface ITypeEditor
    {
        /// <summary>
        /// Raised with a value of the edited property's type when the user changes it, and never
        /// from SetValue.
        /// </summary>
        event PropertyEditedFn OnPropertyEdited;
        FrameworkElement Content { get; }

        void SetValue(object value);
        bool IsEditing { get; }

        //True if it needs the whole height of the property editor's container
        bool IsLarge { get; }
    }
}
