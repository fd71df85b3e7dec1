/*
 * Defines two undo records for the editor. PropertyUndo remembers a target together with a
 * member's old and new values. It writes one of them back through a PropertyNode setter, a
 * reflected property or a field, checked in that order. CreateDestroyUndo toggles a doodad between
 * a live object and a serialized copy, so the same step serves both undo and redo. Both records do
 * nothing once their target or space is no longer alive.
 */
using System;
using Mist;
using System.IO;
using System.Reflection;

namespace Mist
{
  public class PropertyUndo : Undo
  {
    public object Target;
    public object OldValue;
    public object NewValue;
    public PropertyNode Node;
    public PropertyInfo Property;
    public FieldInfo Field;

    /// <summary>
    /// A null NewValue never counts as a change; otherwise the values are compared with
    /// object.Equals, so equal boxed values count as unchanged.
    /// </summary>
    public bool RepresentsChange
    {
      get
      {
        if (NewValue == null)
          return false;

        return !object.Equals(OldValue, NewValue);
      }
    }

    /// <summary>
    /// Uses the same priority as the setters: node name, then property, then field. Field must be
    /// set whenever both Node and Property are null.
    /// </summary>
    public string GetMemberName()
    {
      if (Node != null)
        return Node.OptionalName;
      if (Property != null)
        return Property.Name;
      return Field.Name;
    }

    public string GetTargetName()
    {
      if (Target == null)
        return "null";
      return Target.ToString();
    }

    public override string ToString()
    {
      return "Set " + GetTargetName() + "." + GetMemberName() + " to '" + NewValue + "'";
    }

    public override void ExecuteUndo()
    {
      object target = Target;
      if (ObjectLife.IsAlive(target) == false)
        return;

      if (Node != null)
        Node.Setter(target, OldValue);
      else if (Property != null)
        Property.SetValue(target, OldValue, null);
      else
        Field.SetValue(target, OldValue);
    }

    public override void ExecuteRedo()
    {
      object target = Target;
      if (ObjectLife.IsAlive(target) == false)
        return;

      if (Node != null)
        Node.Setter(target, NewValue);
      else if (Property != null)
        Property.SetValue(target, NewValue, null);
      else
        Field.SetValue(target, NewValue);
    }
  }

	public class CreateDestroyUndo : Undo
	{
		public Doodad ObjectToDelete;
    public MemoryStream ObjectToRecall;
		public Space SpaceToRecallIn;

    /// <summary>
    /// Record for a doodad that was just created: the first undo saves and destroys it.
    /// </summary>
    public static CreateDestroyUndo CreatingObject(Doodad obj)
    {
      CreateDestroyUndo undo = new CreateDestroyUndo();
      undo.SpaceToRecallIn = obj.Space;
      undo.ObjectToDelete = obj;
      return undo;
    }

    /// <summary>
    /// The doodad is serialized now, while it still exists, so the first undo can rebuild it.
    /// </summary>
    public static CreateDestroyUndo DestroyingObject(Doodad obj)
    {
      CreateDestroyUndo undo = new CreateDestroyUndo();
      undo.SpaceToRecallIn = obj.Space;
      undo.SaveObject(obj);
      return undo;
    }

    public override string ToString()
    {
      if (ObjectToDelete != null)
        return "Created " + ObjectToDelete.ToString();
      return "Destroyed object";
    }

    void SaveObject(Doodad obj)
    {
      ObjectToRecall = new MemoryStream();
      SerialStream.Serialize(obj, ObjectToRecall, SerialFlags.None);
      // Rewinds the stream so the later deserialize reads from the start.
      ObjectToRecall.Position = 0;
    }

    /// <summary>
    /// Each call flips the state: a live object is saved and destroyed, or a saved stream is
    /// deserialized and the stream dropped. For example, after CreatingObject, the undo destroys
    /// the object and the redo rebuilds it as a new instance held in ObjectToDelete.
    /// </summary>
    void ExecuteAndSwap()
    {
      if (ObjectLife.IsAlive(ObjectToDelete))
      {
        SaveObject(ObjectToDelete);
        ObjectToDelete.Destroy();
        ObjectToDelete = null;
      }
      else if (ObjectToRecall != null)
      {
        Space space = SpaceToRecallIn;
        if (ObjectLife.IsAlive(space) == false)
          return;
        DoodadContext context = new DoodadContext();
        context.Space = space;
        // The recalled doodad is rebuilt at the root of the space, with no parent.
        context.Parent = null;
        context.Doodads = space.Doodads;

        Doodad recalledObject = SerialStream.Deserialize<Doodad>(new StreamReader(ObjectToRecall), null, context);
        ObjectToRecall = null;
        ObjectToDelete = recalledObject;
      }
    }

		public override void ExecuteUndo()
		{
      ExecuteAndSwap();
		}

		public override void ExecuteRedo()
		{
      ExecuteAndSwap();
    }
	}
}
