// Stand-in for ICSharpCode.AvalonEdit: the members the editor calls, compile-only.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
  public class TextEditor : Control
  {
    public string Text;
    public int SelectionStart;
    public TextArea TextArea;
    public TextDocument Document;
    public IHighlightingDefinition SyntaxHighlighting;
    public event EventHandler TextChanged;
  }
}

namespace ICSharpCode.AvalonEdit.Editing
{
  public class TextArea
  {
    public TextDocument Document;
    public event TextCompositionEventHandler TextEntered;
  }
}

namespace ICSharpCode.AvalonEdit.Document
{
  public interface ISegment { }
  public class DocumentLine { public int LineNumber; }
  public class TextDocument
  {
    public void Replace(ISegment segment, string text) { }
    public DocumentLine GetLineByOffset(int offset) { return null; }
  }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
  public interface IHighlightingDefinition { }
  public class HighlightingManager { public static HighlightingManager Instance; }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
  public static class HighlightingLoader
  {
    public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver) { return null; }
  }
}

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
  public interface ICompletionData { }
  public interface IOverloadProvider { }

  public class CompletionList
  {
    public IList<ICompletionData> CompletionData = new List<ICompletionData>();
    public void SelectItem(string text) { }
  }

  public class PopupWindow
  {
    public PopupWindow(TextArea textArea) { }
    public event EventHandler Closed;
    public void Show() { }
    public void Close() { }
  }

  public class CompletionWindow : PopupWindow
  {
    public CompletionWindow(TextArea textArea) : base(textArea) { }
    public CompletionList CompletionList = new CompletionList();
    public int StartOffset, EndOffset;
  }

  public class OverloadInsightWindow : PopupWindow
  {
    public OverloadInsightWindow(TextArea textArea) : base(textArea) { }
    public IOverloadProvider Provider;
  }
}
