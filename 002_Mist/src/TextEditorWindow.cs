/*
 * Wraps an AvalonEdit editor in a dockable window and adds autocomplete and call tips driven by
 * outside handlers. Typing the member-access or call trigger, or pressing Ctrl+Space, scans back
 * from the caret for the chain of identifiers and raises an event. Handlers answer by calling
 * ShowAutoComplete or ShowCallTips. Every text change reparses the whole document into a word set
 * that ShowAutoCompleteUsingDocumentWords offers. Each show method closes any open suggestion
 * window first, and each window clears its field when closed, so at most one is tracked at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

using AvalonDock;

using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace Mist
{
    public class TextEditorWindow : DockableWindow
    {
        TextEditorForm Form;

        public string Text
        {
            get { return Form.Editor.Text; }
            set { Form.Editor.Text = value; }
        }

        /// <summary>
        /// Besides raising events, both trigger characters are the only separators the backward
        /// identifier scan walks past.
        /// </summary>
        public char MemberAccessTrigger = '.';
        public char CallTrigger = '(';

        /// <summary>
        /// Range of the partial identifier before the caret, found on Ctrl+Space; -1 means none,
        /// and each trigger resets them.
        /// </summary>
        int CompletionStart = -1;
        int CompletionEnd = -1;

        CompletionWindow Completion = null;
        /// <summary>
        /// Identifier to preselect in the completion list; set only for Ctrl+Space right after an
        /// identifier.
        /// </summary>
        string CompletionPartialIdentifier = null;

        OverloadInsightWindow Overloads = null;

        public event EventHandler<TextEditorEvent> OnTextChanged = null;
        public event EventHandler<TextEditorEvent> OnTextEntered = null;
        public event EventHandler<AutoCompleteEvent> OnTriggerMemberAccess = null;
        public event EventHandler<AutoCompleteEvent> OnTriggerCall = null; // CallTrigger from an autocomplete standpoint refers to events such as '('

        /// <summary>
        /// Replaced as a whole by ParseWords on each text change, never edited in place.
        /// </summary>
        HashSet<string> DocumentWords = new HashSet<string>();

        public TextEditorWindow(EditorDockManager editorDock, string name)
            :base(editorDock, name)
        {
            Form = new TextEditorForm();
            this.Content = Form;
            // Document edits reparse the word set; typed text can raise triggers; key previews
            // catch Ctrl+Space.
            Form.Editor.TextChanged += OnTextChangedInternal;
            Form.Editor.TextArea.TextEntered += OnTextEnteredInternal;
            Form.Editor.PreviewKeyDown += Editor_PreviewKeyDown;
        }

        public void SetSyntaxHighlighting(string xml)
        {
            try
            {
                // A parse or load failure shows a message box and keeps the previous highlighting.
                using (XmlReader reader = new XmlTextReader(new StringReader(xml)))
                {
                    Form.Editor.SyntaxHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
                }
            }
            catch(Exception e)
            {
                System.Windows.MessageBox.Show("Unable to set syntax highlighting:\n" + e.Message, "Error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        public void ShowAutoComplete(List<Completion> options)
        {
            CloseSuggestionWindows();

            // An empty list still closes any open suggestion window and then shows nothing.
            if(options.Count == 0)
                return;

            Completion = new CompletionWindow(Form.Editor.TextArea);

            var data = Completion.CompletionList.CompletionData;
            foreach (var option in options)
                data.Add(option);

            // Used when ctrl+space is pressed and there are identifiers this window needs to be able to override (for example CTRL+SPACE after typing 'te')
            if (CompletionPartialIdentifier != null)
            {
                // Setting the range makes the chosen entry replace the partial identifier instead
                // of being inserted after it.
                Completion.StartOffset = CompletionStart;
                Completion.EndOffset = CompletionEnd;
                Completion.CompletionList.SelectItem(CompletionPartialIdentifier);
            }

            // Clears the field when the window closes so CloseSuggestionWindows never closes it
            // twice.
            Completion.Closed += (object a, EventArgs b) =>
            {
                Completion = null;
            };
            Completion.Show();
        }

        public void ShowAutoComplete(List<string> options)
        {
            List<Completion> completions = new List<Completion>();
            foreach (var str in options)
                completions.Add(new Completion(str, string.Empty, Icon.None));
            ShowAutoComplete(completions);
        }

        public void ShowAutoCompleteUsingDocumentWords()
        {
            CloseSuggestionWindows();

            var options = DocumentWords;
            if (options.Count == 0)
                return;

            Completion = new CompletionWindow(Form.Editor.TextArea);

            var data = Completion.CompletionList.CompletionData;
            // Set only after a Ctrl+Space right after an identifier; otherwise the window starts
            // at the caret.
            if (CompletionStart != -1)
            {
                Completion.StartOffset = CompletionStart;
                Completion.EndOffset = CompletionEnd;
            }

            // HashSet order is unspecified, so entries arrive in no set order.
            foreach (var option in options)
                data.Add(new Completion(option, "", Icon.PageOrLayer));
            Completion.Closed += (object a, EventArgs b) =>
            {
                Completion = null;
            };
            Completion.Show();
        }

        public void ShowCallTips(List<Overload> overloads)
        {
            CloseSuggestionWindows();
            if (overloads.Count == 0)
                return;

            Overloads = new OverloadInsightWindow(Form.Editor.TextArea);
            // The provider gets the overload list and the insight window it belongs to.
            Overloads.Provider = new MethodOverloads(overloads, Overloads);
            Overloads.Closed += (object a, EventArgs b) =>
            {
                Overloads = null;
            };
            Overloads.Show();
        }

        public void ShowCallTips(List<string> signatures)
        {
            List<Overload> overloads = new List<Overload>();
            // Signature only; the description stays unset.
            foreach (var str in signatures)
                overloads.Add(new Overload() { Signature = str });
            ShowCallTips(overloads);
        }

        void Editor_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Needs Control alone; Ctrl+Shift+Space does not match.
            if(e.Key == System.Windows.Input.Key.Space && e.KeyboardDevice.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                // Ctrl+Space always goes out as a member-access trigger with empty typed text,
                // never as a call trigger.
                TriggerAutoComplete("", MemberAccessTrigger, true);
                // Marking it handled keeps the space out of the document.
                e.Handled = true;
            }
        }

        void CloseSuggestionWindows()
        {
            if(Overloads != null)
            {
                Overloads.Close();
                Overloads = null;
            }
            if(Completion != null)
            {
                Completion.Close();
                Completion = null;
            }
        }

        void OnTextEnteredInternal(object sender, System.Windows.Input.TextCompositionEventArgs e)
        {
            // A closing bracket dismisses any open suggestion window.
            if (e.Text == ")" || e.Text == "]")
                CloseSuggestionWindows();

            // Multi-character compositions never raise a trigger.
            if (e.Text.Length == 1)
            {
                char c = e.Text[0];
                if (c == MemberAccessTrigger || c == CallTrigger)
                    TriggerAutoComplete(e.Text, c, false);
            }

            if (OnTextEntered != null)
            {
                TextEditorEvent args = new TextEditorEvent();
                args.Text = e.Text;
                args.Editor = this;
                OnTextEntered.Invoke(this, args);
            }
        }

        void TriggerAutoComplete(string textTyped, char trigger, bool isCtrlSpace)
        {
            // When this function activates, the text has already been inserted into form.Editor.Text

            List<string> identifiersBeforeCaret = new List<string>();

            CompletionStart = -1;
            CompletionEnd = -1;
            CompletionPartialIdentifier = null;
            // First, we must locate all strings before the caret that correspond to identifiers, and then return them
            if (Form.Editor.SelectionStart > 0)
            {
                string text = Form.Editor.Text;
                // Starts on the character just before the caret, which is the trigger itself when
                // one was typed.
                int lastAlphaIndex = Form.Editor.SelectionStart - 1;
                int firstAlphaIndex = lastAlphaIndex;
                int testIndex = lastAlphaIndex;
                bool inAlpha = false;
                bool first = true;
                while (true)
                {
                    // Past the document start a '\0' sentinel is used; it is neither alphanumeric
                    // nor a trigger, so it flushes a pending identifier and ends the scan.
                    char testChar = '\0';
                    if (testIndex >= 0)
                        testChar = text[testIndex];

                    if (char.IsLetterOrDigit(testChar))
                    {
                        if (!inAlpha)
                        {
                            inAlpha = true;
                            lastAlphaIndex = testIndex;
                        }
                        firstAlphaIndex = testIndex;
                    }
                    else
                    {
                        if (inAlpha)
                        {
                            // For "foo.bar." with the caret at the end, the scan passes the last
                            // '.', collects "bar", passes the '.', then collects "foo" at the
                            // sentinel, giving ["bar", "foo"].
                            int length = lastAlphaIndex - firstAlphaIndex + 1;
                            string id = text.Substring(firstAlphaIndex, length);
                            identifiersBeforeCaret.Add(id);

                            // True only when the caret sits right after an identifier, as with
                            // Ctrl+Space after typing "te"; a non-alphanumeric character just
                            // before the caret clears first on the spot.
                            if (first == true & isCtrlSpace)
                            {
                                CompletionStart = firstAlphaIndex;
                                CompletionEnd = firstAlphaIndex + length;
                                CompletionPartialIdentifier = id;
                            }
                            inAlpha = false;
                        }

                        first = false;

                        // Any character other than the two triggers ends the scan, so "a + b."
                        // yields only "b", and a space before a '.' stops it too.
                        if (testChar != MemberAccessTrigger && testChar != CallTrigger)
                            break;
                    }
                    testIndex--;
                }
            }

            // AvalonEdit line numbers are one-based.
            int line = Form.Editor.Document.GetLineByOffset(Form.Editor.SelectionStart).LineNumber;

            AutoCompleteEvent args = new AutoCompleteEvent();
            args.Line = line;
            // Reversed so the handler gets identifiers in document order, for example ["foo",
            // "bar"].
            args.IdentifiersBefore = identifiersBeforeCaret.Reverse<string>().ToList();
            args.Editor = this;
            args.IsCtrlSpace = isCtrlSpace;

            // Ctrl+Space passes the member-access trigger, so it always lands in this branch.
            if (trigger == MemberAccessTrigger)
            {
                if (OnTriggerMemberAccess != null)
                    OnTriggerMemberAccess.Invoke(this, args);
            }
            else
            {
                if (OnTriggerCall != null)
                    OnTriggerCall.Invoke(this, args);
            }
        }

        /// <summary>
        /// Words start with a letter and may continue with letters or digits; digits alone never
        /// start a word, so "x1 = 2a" yields "x1" and "a".
        /// </summary>
        void ParseWords(object textContext)
        {
            // If the given text differs from the Form.Editor.Text, it could result in a crash
            // This means we must pass a snapshot of Form.Editor.Text as an argument

            var str = (string)textContext;
            int length = str.Length;
            HashSet<string> words = new HashSet<string>();
            int firstAlpha = 0;
            bool inAlpha = false;
            int i;
            for(i = 0; i <= length; i++)
            {
                char c;
                // The extra pass at i == length with '\0' flushes a word that runs to the end of
                // the text.
                if (i == length)
                    c = '\0';
                else
                    c = str[i];

                bool letter = char.IsLetter(c);
                bool digit = char.IsDigit(c);
                if (letter)
                {
                    if (!inAlpha)
                    {
                        firstAlpha = i;
                        inAlpha = true;
                    }
                }
                else if(!digit)
                {
                    if(inAlpha)
                    {
                        inAlpha = false;
                        string id = str.Substring(firstAlpha, i - firstAlpha);
                        words.Add(id);
                    }
                }
            }
            // The whole set is swapped in at once.
            DocumentWords = words;
        }

        void OnTextChangedInternal(object sender, EventArgs e)
        {
            string text = Form.Editor.Text;
            // The full document is reparsed on every change.
            ParseWords(text);

            if(OnTextChanged != null)
            {
                TextEditorEvent args = new TextEditorEvent();
                args.Text = text;
                args.Editor = this;
                OnTextChanged.Invoke(this, args);
            }
        }
    }
}
