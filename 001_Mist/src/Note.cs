/*
 * A note component with a title, a description and world text. The world text is shown through a
 * sibling TextArea only in editor mode; in other modes the text area is hidden.
 */
using Microsoft.Xna.Framework;

namespace Mist {
    [AutoSerialize]
    [Dependency(typeof(TextArea)),
    Dependency(typeof(Transform2D))]
    public class Note : DoodadComponent {

        [Property, AutoSerialize]
        public string Title;
        [Property, AutoSerialize]
        public string Description;

        private TextArea TextArea;

        private string WorldTextInternal = string.Empty;
        [Property, AutoSerialize]
        public string WorldText {
            get {
                return WorldTextInternal;
            }
            set {
                // Null, empty and whitespace-only text are all stored as the empty string.
                if (string.IsNullOrWhiteSpace(value))
                    value = string.Empty;

                WorldTextInternal = value;

                // Update the text area if running in editor
                if (TextArea != null && Activity.RunMode == ActivityMode.Editor)
                    TextArea.Text = value;
            }
        }

        public override void Initialize() {
            base.Initialize();

            // TextArea is cached only here. A WorldText assignment made before Initialize stores
            // the text without touching the text area, and Initialize copies it across in the
            // editor.
            var textArea = Get<TextArea>();
            TextArea = textArea;

            if (Activity.RunMode == ActivityMode.Editor) {
                textArea.Text = WorldText;
            }
            else {
                textArea.Visible = false;
            }
        }
    }
}
