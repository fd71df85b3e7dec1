using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Mist
{
	/// <summary>
	/// This is a very simple class, but it allows us to use an event when the tools are changed
	/// </summary>
	public class ToolList : IDisposable
	{
		public List<Tool> Tools = new List<Tool>();

		public event Action<Tool> OnToolChanged;

		Tool CurrentToolInternal;

		[Property]
		public Tool CurrentTool
		{
			get
			{
				return CurrentToolInternal;
			}
			set
			{
				if (CurrentToolInternal == value)
					return;
				// Assumes a current tool already exists; setting one before any Add would
				// dereference null.
				CurrentTool.Deactivate();
				CurrentToolInternal = value;
				CurrentTool.Activate();
				if (OnToolChanged != null)
					OnToolChanged(value);
			}
		}

		public void Add(Tool tool)
		{
			if (CurrentToolInternal == null)
			{
				CurrentToolInternal = tool;
				tool.Activate();
				if (OnToolChanged != null)
					OnToolChanged(tool);
			}
			Tools.Add(tool);
		}

		public void Dispose()
		{
			CurrentTool.Deactivate();
		}
	}
}
