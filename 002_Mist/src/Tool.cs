/*
 * Base class for editor tools: it keeps the Editor from ToolInfo and provides empty mouse
 * handlers, key handlers that return false, and empty Activate and Deactivate for subclasses to
 * override. Name is derived from the runtime type name, and IsAlive is always true.
 */
using System;

namespace Mist
{
    public abstract class Tool : EventHandler, ILifespan
    {
        protected readonly Editor Editor;

        /// <summary>
        /// Taken from the concrete subclass's type name, so every subclass gets its own display
        /// name without overriding.
        /// </summary>
        [Property]
        public string Name { get { return GetType().Name.AddSpacesToUpperCamelCase(); } }

        public Tool(ToolInfo info)
        {
            Editor = info.Editor;
        }

        // Mouse events
        public virtual void OnMouseMove(EditorMouseEvent e) { }
        public virtual void OnMouseDown(EditorMouseEvent e) { }
        public virtual void OnMouseUp(EditorMouseEvent e) { }

        // Key events
        public virtual bool Delete() { return false; }
        public virtual bool Copy() { return false; }
        public virtual bool Paste() { return false; }

        // Behaviors
        public virtual void Activate() { }
        public virtual void Deactivate() { }

        public bool IsAlive
        {
            // A tool never reports itself as dead.
            get { return true; }
        }
    }
}
