/*
 * Holds the data passed between the text editor and the auto-complete menu: overload signatures
 * with descriptions, event arguments for text and completion requests, and Completion, the
 * AvalonEdit ICompletionData entry shown in the menu. A Completion pairs its text with an icon
 * loaded through IconLoader and puts that text into the document when the user picks it.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ICSharpCode.AvalonEdit.CodeCompletion;
using System.Windows.Media;

namespace Mist
{
	public class Overload
	{
		public string Signature;
        public string Description;
	}
		
	public class TextEditorEvent : EventArgs
	{
		public string Text;
		public TextEditorWindow Editor;
	}

	public class AutoCompleteEvent : EventArgs
	{
        public int Line;
        /// <summary>
        /// The identifiers in order, in the same form that ReflectionHelpers.ResolveType takes.
        /// </summary>
        public List<string> IdentifiersBefore;
		public TextEditorWindow Editor;
        public bool IsCtrlSpace;
	}
		
    //This class displays some text with an icon to it's left in the auto complete menu
    public class Completion : ICompletionData
    {
		Icon Icon;
        
		public Completion (string text, string description, Icon icon = Icon.None)
        {
            Text = text;
            Icon = icon;
            
            // A null or empty description falls back to a generated hint; for example, text
            // "Count" gets "Auto-complete with 'Count'".
            if (description == null || description.Length == 0)
            {
                Description = "Auto-complete with '" + text + "'";
            }
            else
            { 
                Description = description;
            }
        }

        public ImageSource Image
        {
			get
			{
				// The image is loaded again through IconLoader on every get.
				return IconLoader.Load(Icon);
			}
		}

        public string Text
        {
            get; private set;
        }

        public object Content
        {
            get
            {
                return Text;
            }
        }

        public object Description
        {
            get; private set;
        }

        //Called when the user is done editing
        public void Complete(ICSharpCode.AvalonEdit.Editing.TextArea textArea, ICSharpCode.AvalonEdit.Document.ISegment completionSegment, EventArgs insertionRequestEventArgs)
        {
            // Replaces the segment the user has typed so far with the full text.
            textArea.Document.Replace(completionSegment, Text);
        }

        public double Priority
        {
            get { return 0f;}
        }
    }
}
