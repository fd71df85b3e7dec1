/*
 * A WPF control that draws a PropertyNode tree as nested expanders and editor rows. On the first
 * construction, a static scan maps each type named by a DefaultEditorForTypeAttribute on an
 * ITypeEditor class to that editor class. SetRoot clears the UI and rebuilds it. CreateUi groups a
 * node's children by category, recurses into expandable nodes, creates an editor for each
 * primitive or enumerable node, and routes its edits to PropertyGrid.UserSetValue.
 * UpdatePropertyValues copies each node's CurrentValue into its editor and skips editors that are
 * being edited. Expander open or closed states are remembered by header text across rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Mist
{
	public partial class PropertyGridControl : UserControl
	{
		/// <summary>
		/// Static and shared by every control; maps an edited type to its editor class.
		/// </summary>
		static Dictionary<Type, Type> DefaultEditors = new Dictionary<Type,Type>();
		static bool PluginsLoaded = false;
		PropertyNode Root;
		PropertyGrid Grid;
		/// <summary>
		/// Keyed by header text, so expanders with the same name share one remembered state.
		/// </summary>
		Dictionary<string, bool> IsNameExpanded = new Dictionary<string, bool>();

		// Load all IPropertyGridEditor plugins
		static void LoadAllPlugins()
		{
			// The flag is set before scanning, so only assemblies loaded at the first construction
			// are scanned.
			if (PluginsLoaded)
				return;

			PluginsLoaded = true;
			foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				foreach(var type in assembly.GetLoadableTypes())
				{
					if(type.IsA(typeof(ITypeEditor)))
					{
						// A second editor claiming the same type makes Add throw.
						foreach(DefaultEditorForTypeAttribute attrib in type.GetCustomAttributes(typeof(DefaultEditorForTypeAttribute), true))
							DefaultEditors.Add(attrib.Type, type);
					}
				}
			}
		}

		public PropertyGridControl(PropertyGrid grid)
		{
			LoadAllPlugins();
			InitializeComponent();

			Grid = grid;
		}

		/// <summary>
		/// Editors are recreated for the new tree, so values must be refreshed afterwards through
		/// UpdatePropertyValues.
		/// </summary>
		public void SetRoot(PropertyNode root)
		{
			Root = root;
			MainFrame.Children.Clear();

			if (root != null)
				CreateUi(MainFrame, root);
		}

		public void UpdatePropertyValues()
		{
			UpdatePropertyValues(Root);
		}

		/// <summary>
		/// Relies on CreateUi having assigned TypeEditor to every primitive and enumerable node of
		/// the current root.
		/// </summary>
		void UpdatePropertyValues(PropertyNode node)
		{
			if (node == null) return;
			foreach(var n in node.Children)
			{
				if (n.Kind == NodeKind.Primitive || n.Kind == NodeKind.Enumerable)
				{
					if(!n.TypeEditor.IsEditing)
						n.TypeEditor.SetValue(n.CurrentValue);
				}
				else if (n.Kind == NodeKind.Expandable)
					UpdatePropertyValues(n);
			}
		}

		static void AddAllChildren(List<UIElement> children, StackPanel parent)
		{
			foreach (var child in children)
				parent.Children.Add(child);
		}

		/// <summary>
		/// The out element is a top-bordered Border that wraps the expander, and children go into
		/// the indented out panel. The remembered state for this name overrides defaultExpanded.
		/// Both handlers mark the event handled because Expanded and Collapsed bubble, and an
		/// enclosing expander's handler would otherwise record the inner change under its own name.
		/// </summary>
		void CreateExpander(string name, out UIElement expander, out StackPanel panel, bool defaultExpanded)
		{
			Expander genericExp = new Expander();
			panel = new StackPanel();

			panel.Margin = new Thickness(10, 0, 0, 0);
			panel.SnapsToDevicePixels = true;
			genericExp.Content = panel;

			genericExp.Header = name;
			genericExp.SnapsToDevicePixels = true;
			genericExp.Margin = new Thickness(0, 0, 0, 4);

			Border genericBorder = new Border();
			genericBorder.BorderThickness = new Thickness(0, 1, 0, 0);
			genericBorder.BorderBrush = System.Windows.Media.Brushes.Black;
			genericBorder.CornerRadius = new CornerRadius(0);
			genericBorder.SnapsToDevicePixels = true;
			genericBorder.Child = genericExp;

			expander = genericBorder;

			genericExp.IsExpanded = defaultExpanded;
			bool expanded;
			if (IsNameExpanded.TryGetValue(name, out expanded))
				genericExp.IsExpanded = expanded;
			genericExp.Expanded += (sender, e) => { IsNameExpanded[name] = true; e.Handled = true; };
			genericExp.Collapsed += (sender, e) => { IsNameExpanded[name] = false; e.Handled = true; };
		}

		/// <summary>
		/// Children fall into their category, or "Misc" when they have none. If any child has a
		/// category, each category becomes its own expander, so children A (category "Render") and
		/// B (none) produce expanders "Render" and "Misc". Otherwise the rows are added directly to
		/// parentUi. Method nodes get no UI here.
		/// </summary>
		void CreateUi(StackPanel parentUi, PropertyNode node)
		{
			bool hasExpandables = false;
			Dictionary<string, List<UIElement>> categories = new Dictionary<string, List<UIElement>>();

			foreach (PropertyNode n in node.Children)
			{
				string category = "Misc";
				if(n.OptionalCategory != null)
				{
					hasExpandables = true;
					category = n.OptionalCategory;
				}

				List<UIElement> uiList;
				if(!categories.TryGetValue(category, out uiList))
				{
					uiList = new List<UIElement>();
					categories.Add(category, uiList);
				}

				if (n.Kind == NodeKind.Expandable)
				{
					UIElement genericBorder;
					StackPanel panel;
					// A node without a name gets an empty header.
					CreateExpander(n.OptionalName ?? string.Empty, out genericBorder, out panel, n.DefaultExpanded);
					uiList.Add(genericBorder);
					CreateUi(panel, n);
				}
				else if(n.Kind == NodeKind.Primitive || n.Kind == NodeKind.Enumerable)
				{
					DockPanel primitiveui = new DockPanel();
					primitiveui.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
					primitiveui.SnapsToDevicePixels = true;

					if (n.Kind == NodeKind.Primitive)
					{
						Type foundEditor;
						// Types without a registered editor are shown read-only. Editors are built
						// with the node type as their only constructor argument, so every editor
						// needs a (Type) constructor.
						if (!DefaultEditors.TryGetValue(n.Type, out foundEditor))
							foundEditor = typeof(UnknownTypeEditor);
						
						n.TypeEditor = (ITypeEditor)Activator.CreateInstance(foundEditor, n.Type);
					}
					else
						n.TypeEditor = new EnumerableEditor(n.EnumeratedOptions);

					n.TypeEditor.Content.SnapsToDevicePixels = true;

					if (n.OptionalName != null)
					{
						TextBlock nameBlock = new TextBlock();
						nameBlock.Text = n.OptionalName;
						primitiveui.Children.Add(nameBlock);

						// A large editor goes below its name; otherwise the name sits on the left
						// and the editor is right-aligned with a minimum width of 80.
						if (n.TypeEditor.IsLarge)
							DockPanel.SetDock(nameBlock, Dock.Top);
						else
						{
							DockPanel.SetDock(nameBlock, Dock.Left);
							DockPanel.SetDock(n.TypeEditor.Content, Dock.Right);
							n.TypeEditor.Content.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
							n.TypeEditor.Content.MinWidth = 80;
						}
					}
					primitiveui.Children.Add(n.TypeEditor.Content);

					PropertyNode localChild = n;
					n.TypeEditor.OnPropertyEdited += (value) =>
					{
						Grid.UserSetValue(localChild, value);
					};

					Border border = new Border();
					
					border.Child = primitiveui;
					border.BorderThickness = new Thickness(0, 0, 0, 1);
					border.BorderBrush = System.Windows.Media.Brushes.LightGray;
					border.Margin = new Thickness(0, 5, 0, 0);
					border.Padding = new Thickness(0, 0, 0, 5);
					border.SnapsToDevicePixels = true;
					uiList.Add(border);
				}
			}

			// Uses expanders
			if(hasExpandables)
			{
				foreach (var set in categories.ToList())
				{
					UIElement genericBorder;
					StackPanel panel;
					// Category expanders start collapsed unless a state is remembered for that
					// name.
					CreateExpander(set.Key, out genericBorder, out panel, false);
					AddAllChildren(set.Value, panel);

					parentUi.Children.Add(genericBorder);
				}
			}
			else
			{
				foreach (var set in categories)
					AddAllChildren(set.Value, parentUi);
			}
		}
	}
}
