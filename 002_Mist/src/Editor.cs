/*
 * Engine component that hosts the level editor. Initialize registers resource types and hooks
 * engine events, and once all components exist it destroys running activities, loads the main
 * activity in editor mode, builds docked windows, commands and tools, then opens the starting
 * space paused. Engine updates become EditorUpdate only while no test game runs; that refreshes
 * the object tree and draws the selection. Play saves and starts a separate game-mode activity,
 * and Stop destroys it. SetSelection keeps the property grid, tree highlight and SelectedObject in
 * step, and the edit commands act on that shared selection.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using WinForms = System.Windows.Forms;

namespace Mist
{
	[Dependency(typeof(Graphics))]
	[Dependency(typeof(Assets))]
	public class Editor : EngineComponent
	{
		/// <summary>
		/// The fixed seed 555 gives the same sequence on every run.
		/// </summary>
		Random Rand = new Random(555);

		// settings
		[Property]
		public string StartingSpace;
		[Property]
		public float ScrollSpeed;

		public static class Events
		{
			/// <summary>
			/// Raised by OnEngineUpdate in place of the engine update while no test game runs, so
			/// editor-only per-frame work pauses during play.
			/// </summary>
			public static readonly Event<EngineUpdateEvent> EditorUpdate = new Event<EngineUpdateEvent>(false);
		}

		public EditorDockManager EditorDock;

		// activities/games
		public Activity EditingActivity;
		public Space EditingSpace;
		public Activity TestingActivity;

		/// <summary>
		/// The previous space is destroyed first, so only one editing space exists. The new
		/// instance is created inside EditingActivity and set up in MainViewport, so both must
		/// already exist; SetupEditor sets them in that order.
		/// </summary>
		public void SwitchToSpace(CloneableResource<Space> spaceResource)
		{
			if (EditingSpace != null)
				EditingSpace.Destroy();
			EditingSpace = spaceResource.CreateInstance(new SpaceContext { Activity = EditingActivity });
			EditingSpace.Paused = true;
			MainViewport.SetupSpace(EditingSpace);
		}

		// graphics
		public GraphicsDevice Device;
		public Graphics Graphics;

		// property grids
		public PropertyGrid MainPropertyGrid, ToolPropertyGrid;

		// commands
		public CommandManager CommandManager;

		// hierarchy views
		public Tree ObjectTree;
		public Tree ResourceTree;
		public Terminal Terminal;
		public EditorViewport MainViewport;
		public MiniMap MiniMap;
		public UndoHistory UndoHistory;

		List<EditorViewport> Viewports = new List<EditorViewport>();
		public ActivityTreeView ObjectTreeView;

		public object SelectedObject;

		// tools
		public ToolList ToolList = new ToolList();
		public UndoQueue Undos = new UndoQueue();

		public bool WasSelected;

		public override void Initialize()
		{
			base.Initialize();

			// create resource types
			Assets assets = Engine.Get<Assets>();
			// Each resource interface type gets list-based enumeration through TypeFactory so its
			// values can be picked by asset name; see RegisterAssetType.
			foreach (Type type in assets.EnumerateResourceInterfaces())
				RegisterAssetType(type, assets);

			// get components
			Graphics = Owner.Get<Graphics>();

			// create the dock manager
			EditorDock = new EditorDockManager();
			EditorDock.Editor = this;
			EditorDock.Engine = Engine;

			// An engine-wide stop tears down the test game through the same path as the Stop
			// command.
			ConnectTo(Engine, Engine.Events.StopGame, OnEngineStopGame, null);

			ConnectTo(Engine, Engine.Events.Update, OnEngineUpdate, null);

			ConnectTo(Engine, Editor.Events.EditorUpdate, OnEditorUpdate, null);
		}

		private void OnEngineStopGame(EmptyEvent e)
		{
			OnStopGame();
		}

		private void OnEngineUpdate(EngineUpdateEvent e)
		{
			// Forwarding only while TestingActivity is null stops the tree refresh and selection
			// drawing for as long as a test game runs.
			if (TestingActivity == null)
				Engine.SendEvent(this, Editor.Events.EditorUpdate, e);
		}

		private void OnEditorUpdate(EngineUpdateEvent e)
		{
			// update reload as needed
			ObjectTreeView.AttemptRefresh();

			var selectedDoodad = SelectedObject as Doodad;
			if (selectedDoodad != null)
				selectedDoodad.DebugDraw();
		}

		// Starts the editor with the start space if it's the first time playing
		public override void OnAllComponentsInitialized()
		{
			base.OnAllComponentsInitialized();
			SetupEditor();
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			serializer.Member("StartingSpace", ref StartingSpace, "Default.space");
			serializer.Member("ScrollSpeed", ref ScrollSpeed, 20.0f);
		}

		/// <summary>
		/// OnDeleteCommand passes nulls here to clear the grid, the shared selection and the tree
		/// highlight together.
		/// </summary>
		public void SetSelection(object obj, IPropertyProvider provider)
		{
			MainPropertyGrid.SetSelection(obj, provider);

			SelectedObject = obj;

			// also set the tree selection
			ObjectTree.SelectByUserData(obj);
		}

		/// <summary>
		/// CommandManager must already exist; SetupWindows creates it just before calling this.
		/// </summary>
		private void SetupCommands()
		{
			{
				var command = new Command("Save");
				command.Description = "Saves the level";
				command.Category = "File";
				command.Icon = Icon.Save;
				command.Keywords.Add("Editor");
				command.Keywords.Add("File");
				command.Keywords.Add("Level");
				command.ShortcutModifiers = KeyModifiers.Control;
				command.ShortcutKey = Key.S;
				command.Handlers += OnSaveCommand;
				CommandManager.CreateCommand(command);
			}

			{
				var command = new Command("ScanForUnusedAssets");
				command.Description = "Scans content libraries for unused assets";
				command.Category = "File";
				command.Icon = Icon.Find;
				command.Keywords.Add("Editor");
				command.Keywords.Add("File");
				command.ShortcutModifiers = KeyModifiers.Control;
				command.ShortcutKey = Key.U;
				command.Handlers += OnScanUnusedCommand;
				CommandManager.CreateCommand(command);
			}

			{
				var command = new Command("Undo");
				command.Description = "Undo the last operation";
				command.Category = "Edit";
				command.Icon = Icon.Undo;
				command.Keywords.Add("Editor");
				command.ShortcutModifiers = KeyModifiers.Control;
				command.ShortcutKey = Key.Z;
				// Undo and Redo bind directly to the UndoQueue that drag moves, drops, pastes and
				// deletes push into.
				command.Handlers += Undos.Undo;
				CommandManager.CreateCommand(command);
			}

			{
				var command = new Command("Redo");
				command.Description = "Redo the last undone operation";
				command.Category = "Edit";
				command.Icon = Icon.Redo;
				command.Keywords.Add("Editor");
				command.ShortcutModifiers = KeyModifiers.Control;
				command.ShortcutKey = Key.Y;
				command.Handlers += Undos.Redo;
				CommandManager.CreateCommand(command);
			}

			{
				var command = new Command("Cut");
				command.Description = "Cut the current selection";
				command.Category = "Edit";
				command.Icon = Icon.Cut;
				command.ShortcutModifiers = KeyModifiers.Control;
				command.ShortcutKey = Key.X;
				command.Handlers += OnCutCommand;
				CommandManager.CreateCommand(command);
			}

			{
				var command = new Command("Copy");
				command.Description = "Copy the current selection";
				command.Category = "Edit";
				command.Icon = Icon.Copy;
				command.ShortcutModifiers = KeyModifiers.Control;
				command.ShortcutKey = Key.C;
				command.Handlers += OnCopyCommand;
				CommandManager.CreateCommand(command);
			}

			{
				var command = new Command("Paste");
				command.Description = "Paste whatever is on the clipboard";
				command.Category = "Edit";
				command.Icon = Icon.Paste;
				command.ShortcutModifiers = KeyModifiers.Control;
				command.ShortcutKey = Key.V;
				command.Handlers += OnPasteCommand;
				CommandManager.CreateCommand(command);
			}

			{
				var command = new Command("Focus");
				command.Description = "Focus on the selected object";
				command.Category = "Editor";
				command.Icon = Icon.Find;
				command.ShortcutModifiers = KeyModifiers.Control;
				command.ShortcutKey = Key.F;
				command.Handlers += OnFocusCommand;
				CommandManager.CreateCommand(command);
			}

			{
				var command = new Command("DeleteObject");
				command.Description = "Delete the currently selected object";
				command.Category = "Editor";
				command.Icon = Icon.RedX;
				command.ShortcutKey = Key.Delete;
				command.Handlers += OnDeleteCommand;
				CommandManager.CreateCommand(command);
			}

			{
				var command = new Command("Run");
				command.Description = "Runs the current game for testing";
				command.Category = "Game";
				command.Icon = Icon.Play;
				command.Keywords.Add("Editor");
				command.Keywords.Add("Level");
				command.ShortcutKey = Key.F5;
				command.Handlers += OnPlayCommand;
				CommandManager.CreateCommand(command);
			}

			{
				var command = new Command("Stop");
				command.Description = "Stops the game that is currently being tested";
				command.Category = "Game";
				command.Icon = Icon.Stop;
				command.Keywords.Add("Editor");
				command.Keywords.Add("Level");
				// Escape with no modifier; OnStopGame returns at once when no test game is
				// running.
				command.ShortcutKey = Key.Escape;
				command.Handlers += OnStopGame;
				CommandManager.CreateCommand(command);
			}

			{
				var command = new Command("ShowFpsGraph");
				command.Description = "Brings up a graph of the engine's performance";
				command.Category = "Performance";
				command.Keywords.Add("Editor");
				command.Keywords.Add("Graph");
				command.ShortcutModifiers = KeyModifiers.Control;
				command.ShortcutKey = Key.P;
				// Each invocation opens a new chart and connects its own FpsUpdated handler with
				// this editor as owner, so charts opened earlier keep receiving data as well.
				command.Handlers += () => {

					var chart = new Chart(EditorDock, "Performance");
					chart.SetChartType(ChartType.LineThin);
					chart.MaxValues = 40;

					ConnectTo(Engine, Engine.Events.FpsUpdated, (FpsEvent e) =>
					{
						chart.Add(e.Frame, (object)e.FramesPerSecond);
					}, this);
				};
				
				CommandManager.CreateCommand(command);
			}
		}

		// Events

		private void ResourceTree_OnItemDoubleClicked(object sender, TreeItemEvent e)
		{
			// Only a space resource switches the edited space; double-clicking any other node does
			// nothing. The loaded value is cast to the cloneable space template that SwitchToSpace
			// instantiates.
			if(e.Node.UserData is ResourceIdentifier)
			{
				var asset = (ResourceIdentifier)e.Node.UserData;
				if(asset.ResourceType.ActualType == typeof(CloneableResource<Space>))
				{
					var resource = asset.Load<Resource>();
					if(resource != null)
					{
						var spaceResource = (CloneableResource<Space>)resource.Value;
						SwitchToSpace(spaceResource);
					}
				}
			}
		}


		private void ResourceTree_OnItemSelected(object sender, TreeItemEvent e)
		{
			if (e.Node.UserData is ResourceIdentifier)
			{
				var asset = (ResourceIdentifier)e.Node.UserData;
				// The resource is loaded on selection so the property grid can show its value.
				var resource = asset.Load<Resource>();
				if (resource != null)
					SetSelection(resource.Value, new GeneralPropertyProvider());
			}
		}

		/// <summary>
		/// Both blocks run on every drop, and each acts only when the drag data came from its own
		/// tree: a resource creates a new object, while an object-tree doodad is moved to the drop
		/// point.
		/// </summary>
		private void OnMainViewportDragDrop(object sender, EditorMouseDropEvent e)
		{
			{
				TreeNode node = ResourceTree.GetDragDropDataOrNull(e.Drag);
				if (node != null)
				{
					var resource = node.UserData as ResourceIdentifier;
					if (resource != null)
						DropResourceOnSpace(e.PixelPosition, resource);
				}
			}

			{
				TreeNode node = ObjectTree.GetDragDropDataOrNull(e.Drag);
				if(node != null)
				{
					var doodad = node.UserData as Doodad;
					if(doodad != null)
					{
						var transform = doodad.Get<Transform2D>();
						if(transform != null)
						{
							// The old position is captured before the move so the undo can restore
							// it.
							var oldPosition = transform.WorldPosition;
							transform.WorldPosition = e.ZeroPlaneMousePosition;

							// create an undo state
							var undo = new PropertyUndo();
							undo.Target = transform;
							undo.OldValue = oldPosition;
							// NewValue is read back from the transform instead of the event
							// position. The property is found by reflection, and a drop onto the
							// current position makes no change and is not queued.
							undo.NewValue = transform.WorldPosition;
							undo.Property = transform.GetType().GetProperty("WorldPosition");
							if (undo.RepresentsChange)
								Undos.Add(undo);
						}
					}
				}
			}


		}

		private void DropResourceOnSpace(IntVec2 pixelPosition, ResourceIdentifier identifier)
		{
			var manager = identifier.Manager;

			// The drop point is converted to the zero plane before any object is created.
			var pos = MainViewport.GetZeroPlaneMousePosition(pixelPosition);

			// create object there
			Doodad doodad = null;
			// Doodad templates are instanced directly. A 2D display resource instead gets a
			// default doodad whose sprite shows it and is sized from that source. Any other
			// resource type creates nothing.
			if(identifier.ActualType == typeof(CloneableResource<Doodad>))
			{
				var doodadResource = identifier.Load<CloneableResource<Doodad>>();
				if (doodadResource != null)
					doodad = EditingSpace.Create(doodadResource);

			}
			else if(identifier.ActualType.IsA(typeof(IDisplay2DResource)))
			{
				var display2DResource = (IHandle<IDisplay2DResource>)identifier.Load<Resource>();
				if(display2DResource != null)
				{
					doodad = EditingSpace.Create(EngineAssets.DefaultDoodad);
					var sprite = doodad.Get<Sprite>();
					sprite.Source = display2DResource;
					sprite.SizeToSource(3);
				}
			}

			if (doodad != null)
			{
				// Each created object gets a create undo and becomes the selection before it is
				// moved to the drop point.
				Undos.Add(CreateDestroyUndo.CreatingObject(doodad));

				SetSelection(doodad, new ComponentPropertyProvider());

				var transform = doodad.Get<Transform2D>();
				// A doodad without a Transform2D is still created and selected, just not
				// positioned.
				if (transform != null)
					transform.WorldPosition = pos;
			}
		}

		private void OnTerminalInput(object sender, TerminalInput e)
		{
		}

		private void EvrotoTree_OnItemSelected(object sender, TreeItemEvent e)
		{
			SetSelection(e.Node.UserData, new ComponentPropertyProvider());
		}

		/// <summary>
		/// Zooms by moving the camera on Z. For example, a WheelDelta of 1 with the default
		/// ScrollSpeed of 20 lowers ZValue by 20.
		/// </summary>
		private void OnMainViewportMouseWheel(object sender, EditorMouseEvent e)
		{
			MainViewport.CameraTransform.ZValue -= e.WheelDelta * ScrollSpeed;
		}

		private void OnMainViewportMouseMove(object sender, EditorMouseEvent e)
		{
			// Middle-drag pans: the previous pixel position is mapped to the zero plane, and the
			// camera moves against the world-space difference so the grabbed point follows the
			// cursor. If the point under the cursor shifts by (2, 0), the camera moves by (-2, 0).
			if(e.MiddleButton)
			{
				var oldPoint = e.Viewport.GetZeroPlaneMousePosition(e.PixelPosition - e.PixelDelta);
				var delta = e.ZeroPlaneMousePosition - oldPoint;
				MainViewport.CameraTransform.WorldPosition -= delta;
			}
			else
			{
				// Every other mouse move goes to the active tool.
				ToolList.CurrentTool.OnMouseMove(e);
			}
		}

		private void OnMainViewportMouseUp(object sender, EditorMouseEvent e)
		{
			ToolList.CurrentTool.OnMouseUp(e);
		}

		private void OnMainViewportMouseDown(object sender, EditorMouseEvent e)
		{
			ToolList.CurrentTool.OnMouseDown(e);
		}

		/// <summary>
		/// Returns the nearest doodad by Transform2D distance, with no radius limit, so any
		/// position yields a result if one qualifies. It returns null when none has a transform.
		/// Cameras are excluded, and on a tie the first one found is kept because the comparison is
		/// strict.
		/// </summary>
		public Doodad GetDoodadAtWorldPosition(Vector2 position)
		{
			var bestDistance = float.MaxValue;
			Doodad bestDoodad = null;
			foreach (var doodad in EditingSpace.Doodads)
			{
				// Ignore camera doodads
				if (doodad.Get<ICamera>() != null)
					continue;
				var t = doodad.Get<Transform2D>();
				if (t != null)
				{
					var distance = Vector2.Distance(t.WorldPosition, position);
					if (distance < bestDistance)
					{
						bestDoodad = doodad;
						bestDistance = distance;
					}
				}
			}
			return bestDoodad;
		}

		/// <summary>
		/// True shows the game view and activates only the main window. False hides the game view
		/// and activates the other windows instead.
		/// </summary>
		public void ShowWindows(bool mainWindow)
		{
			Engine.Get<GameWindowControl>().Visible = mainWindow;

			var owner = Engine.Owner;

			foreach (var window in owner.Windows)
				window.Active = !mainWindow;
			// Set after the loop, so the main window's state wins even if it is also listed in
			// Windows.
			owner.MainWindow.Active = mainWindow;
		}

		public void SetupTools()
		{
			// This grid is created here rather than in SetupWindows, and OnToolChanged is hooked
			// before any tool is added. ToolList.Add makes the first tool current, so the grid
			// shows SelectionTool from the start.
			ToolPropertyGrid = new PropertyGrid(EditorDock, "Tools");

			var info = new ToolInfo();
			info.Editor = this;

			ToolList.OnToolChanged += (tool) => 
			{
				ToolPropertyGrid.SetSelection((object)tool, null);
			};

			ToolList.Add(new SelectionTool(info));
			ToolList.Add(new MoveTool(info));
			ToolList.Add(new RotateTool(info));
			ToolList.Add(new PaintTool(info));
			ToolList.Add(new TerrainPaintTool(info));
			ToolList.Add(new PixelSelectionTool(info));
			ToolList.Add(new ChunkMoveTool(info));

			int shortcutCount = 0;
			foreach(var tool in ToolList.Tools)
			{
				var name = tool.GetType().Name;
				{
					var command = new Command(name);
					command.Description = "Use the " + name.AddSpacesToUpperCamelCase();
					command.Category = "Tools";
					command.Icon = Icon.Wizard;
					command.Keywords.Add("Editor");
					command.ShortcutModifiers = KeyModifiers.Control;
					// Tools get Ctrl plus consecutive digit keys in the order added: SelectionTool
					// is Ctrl+1 and ChunkMoveTool, the seventh, is Ctrl+7.
					command.ShortcutKey = (Key)((int)Key.D1 + shortcutCount);
					// A per-iteration copy, so each command's handler selects its own tool.
					var toolToSelected = tool;
					command.Handlers += () => { ToolList.CurrentTool = toolToSelected; };
					CommandManager.CreateCommand(command);
				}

				++shortcutCount;
			}

			
		}

		// Setup user interface
		public void SetupWindows()
		{
			Device = Graphics.Device;

			MainPropertyGrid = new PropertyGrid(EditorDock, "Properties");

			// CommandManager must exist before SetupCommands and SetupTools, which both register
			// commands with it.
			CommandManager = new CommandManager(EditorDock);
			SetupCommands();

			SetupTools();

			ObjectTree = new Tree(EditorDock, "Objects");
			ResourceTree = new Tree(EditorDock, "Resources");

			Terminal = new Terminal(EditorDock, "Console", false);
			Terminal.OnInput += OnTerminalInput;
			Terminal.WriteLine("Welcome to the editor!");

			// Engine notifications are echoed to the console as "name: message" whatever their
			// mode, for example "Editor: Unused asset report saved to ...".
			DebugEx.OnDoNotify += (name, message, mode) => { Terminal.WriteLine(name + ": " + message); };

			MainViewport = new EditorViewport(EditorDock, "Viewport");
			Viewports.Add(MainViewport);

			// Setup main editorial activities
			MainViewport.OnDragDrop += OnMainViewportDragDrop;
			MainViewport.OnMouseDown += OnMainViewportMouseDown;
			MainViewport.OnMouseUp += OnMainViewportMouseUp;
			MainViewport.OnMouseMove += OnMainViewportMouseMove;
			MainViewport.OnMouseWheel += OnMainViewportMouseWheel;

			MiniMap = new MiniMap(EditorDock, "Mini Map", MainViewport);

			UndoHistory = new UndoHistory(EditorDock, "Undo History", Undos);

			// object tree
			{
				// The tree provider binds to EditingActivity, which SetupEditor creates before
				// calling this.
				var provider = new ActivityTreeView(EditingActivity);
				ObjectTree.Provider = provider;
				ObjectTree.OnItemSelected += EvrotoTree_OnItemSelected;
				ObjectTreeView = provider;
			}

			// resource tree
			{
				var provider = new ResourceTreeView(Engine.Get<Assets>());
				ResourceTree.Provider = provider;
				ResourceTree.OnItemSelected += ResourceTree_OnItemSelected;
				ResourceTree.OnItemDoubleClicked += ResourceTree_OnItemDoubleClicked;

				var cloneCommand = new Command<TreeItemEvent>("Clone");
				cloneCommand.HandlersWithArguments += (e) =>
				{
					var asset = e.Node.UserData as ResourceIdentifier;
					// Clones whatever resource node the context menu was opened on.
					Engine.Get<Assets>().CloneResource(asset);
				};
				ResourceTree.CreateContextCommand(cloneCommand);
			}

			SetSelection(EditingSpace, new ComponentPropertyProvider());
		}

		// Called when starting and stopping the game
		public void SetupEditor()
		{
			// get system components
			var engine = Engine;
			var engineAssets = engine.Get<Assets>();

			// start up main activity
			var activities = base.Engine.Activities.ToArray();
			foreach (var testActivity in activities)
				testActivity.Destroy();

			var context = new ActivityContext();
			context.Engine = engine;
			context.RunMode = ActivityMode.Editor;

			// load our "root" activity
			var mainActivityResource = engineAssets.LoadRequiredResource<CloneableResource<Activity>>(@"Game\Main.activity");
			// The activity is created before SetupWindows because the object tree needs it. The
			// space is switched after it because SwitchToSpace needs MainViewport.
			EditingActivity = mainActivityResource.Value.CreateInstance(context);

			SetupWindows();

			var startSpace = engineAssets.LoadRequiredResource<CloneableResource<Space>>(StartingSpace);
			SwitchToSpace(startSpace.Value);
		}

		// RESOURCES
		private void RegisterAssetType(Type type, Assets assets)
		{
			// Registers three callbacks: the list of names, an index-to-loaded-resource lookup,
			// and a value-to-index lookup used to show the current choice.
			TypeFactory.RegisterEnumerableType(type,
				() => assets.EnumerateResourceNames(type),
				(index) => assets.EnumerateResourcesOfType(type).ToList()[index].Load<Resource>(),
				(value) =>
				{
					// A null value maps to index 0, the first entry.
					if (value == null)
						return 0;

					// first attempt to match the object loaded to something already loaded
					int i = 0;
					foreach (var resource in assets.EnumerateResourcesOfType(type))
					{
						// First pass: a reference match against values already loaded.
						if (value == resource.LoadedValue)
							return i;
						++i;
					}

					// otherwise attempt to load the resource by name
					i = 0;
					foreach (var resource in assets.EnumerateResourcesOfType(type))
					{
						// Second pass: match by full library name, which needs the value to be an
						// IHandle<Resource>. A value whose name matches the third resource returns
						// 2.
						if(((IHandle<Resource>)value).Value.Identifier.FullLibraryName == resource.FullLibraryName)
							return i;
						++i;
					}


					// still failed, what can we do?
					throw new Exception("Unable to enumerate resource value");
				});
		}



		///// COMMANDS

		void OnCopyCommand()
		{
			// The active tool gets the first chance and returns true when it has handled the copy
			// itself. Otherwise the selection is serialized and placed on the clipboard as UTF-8
			// text.
			if (ToolList.CurrentTool.Copy())
				return;

			MemoryStream stream = new MemoryStream();
			SerialStream.Serialize(SelectedObject, stream);
			WinForms.Clipboard.SetText(Encoding.UTF8.GetString(stream.ToArray()));
		}

		void OnCutCommand()
		{
			// Cut is copy then delete, and each step consults the active tool on its own.
			OnCopyCommand();
			OnDeleteCommand();
		}

		void OnPasteCommand()
		{
			if (ToolList.CurrentTool.Paste())
				return;

			try
			{
				var text = WinForms.Clipboard.GetText();
				// Only clipboard text that parses as a Doodad node is pasted. It is added to
				// EditingSpace at top level with no parent, and any exception, such as unparsable
				// text, is swallowed.
				var tree = (ObjectNode)SerialStream.ToTreeOrNull(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text))));
				if(tree != null && tree.Type == "Doodad")
				{
					var doodad = SerialStream.Deserialize<Doodad>(tree, null, new DoodadContext
					{
						Space = EditingSpace,
						Parent = null,
						Doodads = EditingSpace.Doodads
					});

					Undos.Add(CreateDestroyUndo.CreatingObject(doodad));
					if (doodad != null)
						SetSelection(doodad, new ComponentPropertyProvider());
				}
			}
			catch
			{
				// nothing we can do
			}
		}

		void OnDeleteCommand()
		{
			if (ToolList.CurrentTool.Delete())
				return;

			object obj = SelectedObject;
			// Clearing the selection first means the grid and tree stop referring to the object
			// before it is destroyed.
			SetSelection(null, null);

			var doodad = obj as Doodad;
			// Only doodads get an undo entry. Other IDisposable objects are disposed, and
			// compositions are destroyed, without one. A Doodad always takes the first branch.
			if (doodad != null)
			{
				Undos.Add(CreateDestroyUndo.DestroyingObject(doodad));

				doodad.Destroy();
			}
			else
				if (obj is IDisposable)
				((IDisposable)obj).Dispose();
			else
				if (obj is Composition)
			{
				var composition = (Composition)obj;
				composition.Destroy();
			}
		}

		void OnPauseCommand()
		{
		}

		void OnResumeCommand()
		{
		}

		void OnSaveCommand()
		{
			EditingSpace.Save();
		}

		// Finds unused assets, produces a report of unused assets
		void OnScanUnusedCommand()
		{
			var assets = Engine.Get<Assets>();

			// enumerate all assets/references and build a hashset
			var references = new HashSet<string>();

			// now find all references
			var regex = new System.Text.RegularExpressions.Regex(@"[a-zA-Z0-9_]+\\\\?[a-zA-Z0-9_]+\.[a-zA-Z0-9_]+", System.Text.RegularExpressions.RegexOptions.Compiled);
			foreach (var resource in assets.AllAssets.Values)
			{
				var text = System.IO.File.ReadAllText(resource.File.FullName);

				// find all embedded references
				foreach (System.Text.RegularExpressions.Match match in regex.Matches(text))
				{
					references.Add(match.Value.Replace("\\\\", @"\"));
				}

				// shortcut
				if (text.Contains("IgnoreUnusedAsset = [True]"))
				{
					references.Add(resource.FullLibraryName);
				}
			}

			// look up what isn't in the hashset
			var unusedAssets = new StringBuilder();
			foreach (var resource in assets.AllAssets.Values)
			{
				if (!references.Contains(resource.FullLibraryName))
					unusedAssets.AppendLine("[" + resource.FullLibraryName + "]");
			}

			var fileData = unusedAssets.ToString();
			var filePath = Path.Combine(AssetDirectories.UserEditorDirectory, "UnusedAssetReport.txt");
			// The notification is raised before the report file is written.
			DebugEx.DoNotify("Editor", "Unused asset report saved to '" + filePath + "'", NotifyMode.ShowToUsers);
			SafeFileStream.WriteAllText(filePath, fileData);
		}

		void OnFocusCommand()
		{
			var doodad = SelectedObject as Doodad;
			if(doodad != null)
			{
				var t = doodad.Get<Transform2D>();
				var cameraTransform = MainViewport.CameraTransform;
				if (t != null)
					cameraTransform.WorldPosition = t.WorldPosition;
			}
		}

		/// <summary>
		/// Runs the game in test mode
		/// </summary>
		public void OnPlayCommand()
		{
			// Any running test game is stopped and the space saved first, so the game loads the
			// latest edits.
			OnStopGame();

			// save the space
			OnSaveCommand();

			
			var mainActivityResource = Engine.Get<Assets>().LoadRequiredResource<CloneableResource<Activity>>(@"Game\Main.activity");
			var testActivityContext = new ActivityContext();
			testActivityContext.Engine = Engine;
			testActivityContext.RunMode = ActivityMode.Game;
			testActivityContext.RecommendedStartingSpace = EditingSpace.Archetype;
			// A second instance of the main activity runs in game mode, starting from the edited
			// space's archetype, while the editing activity stays alive.
			TestingActivity = mainActivityResource.Value.CreateInstance(testActivityContext);
			

			// use MistGame to setup a simple screen for the game to come through
			Engine.Owner.IsTestingGame = true;
			ShowWindows(true);
		}

		public void OnStopGame()
		{
			if (TestingActivity == null)
				return;

			TestingActivity.Destroy();
			// Clearing the field lets OnEngineUpdate resume forwarding EditorUpdate.
			TestingActivity = null;

			Engine.Owner.IsTestingGame = false;
			ShowWindows(false);
		}
	}
}
