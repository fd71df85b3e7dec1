/*
 * Provides two ITypeEditor implementations. UnknownTypeEditor is a read-only grey text that shows
 * ToString or "(null)", never reports editing and never raises edits. StringEditor is the default
 * for string: a wrapping multi-line TextBox that reports its text on every change and again on
 * losing focus. It suppresses those reports while SetValue writes text from code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mist
{
	public class UnknownTypeEditor : ITypeEditor
	{
		public UnknownTypeEditor(Type forType)
		{
			Block.Foreground = Brushes.DarkGray;
		}
		public void SetValue(object value)
		{
			if (value != null)
				Block.Text = value.ToString();
			else
				Block.Text = "(null)";
		}
		public bool IsEditing
		{
			get { return false; }
		}
		public FrameworkElement Content
		{
			get { return Block; }
		}
		public bool IsLarge
		{
			get { return false; }
		}
		/// <summary>
		/// Handlers are discarded, so this editor never reports an edit.
		/// </summary>
		public event PropertyEditedFn OnPropertyEdited
		{
			add { }
			remove { }
		}
		TextBlock Block = new TextBlock();
	}

	[DefaultEditorForType(Type = typeof(String))]
	public class StringEditor : ITypeEditor
	{
		/// <summary>
		/// True only inside SetValue. It stops text written from code from being reported as a user
		/// edit, which would call UserSetValue and record an undo.
		/// </summary>
		bool IgnoreValueChanges = false;
		public StringEditor(Type forType)
		{
			Box.GotFocus += GotFocus;
			Box.LostFocus += OnLostFocus;
			Box.TextChanged += OnTextChanged;
			Box.TextWrapping = TextWrapping.Wrap;
			Box.AcceptsReturn = true;

		}

		void GotFocus(object sender, RoutedEventArgs e)
		{
			Box.SelectAll();
		}
		void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (!IgnoreValueChanges && OnPropertyEdited != null)
				OnPropertyEdited(Box.Text);
		}
		void OnLostFocus(object sender, RoutedEventArgs e)
		{
			// Sends the current text once more when focus leaves.
			OnTextChanged(null, null);
		}
		public void SetValue(object value)
		{
			IgnoreValueChanges = true;
			if (value != null)
			{
				string t = (string)value;
				if (t != Box.Text)
					Box.Text = t;
			}
			else
				Box.Text = null;
			IgnoreValueChanges = false;
		}
		public bool IsEditing
		{
			// Tied to focus, so grid refreshes do not overwrite text while the user is typing.
			get { return Box.IsFocused; }
		}
		public event PropertyEditedFn OnPropertyEdited;
		public FrameworkElement Content
		{
			get { return Box; }
		}
		public bool IsLarge
		{
			get { return false; }
		}
		private TextBox Box = new TextBox();
	}
}
