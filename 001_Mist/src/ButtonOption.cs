/*
 * Cycles an int field of Options that is chosen by name through reflection, and shows "Friendly
 * Name: value" on the TextArea. SetOptionName looks up the field and its string-array companion
 * named with an "Options" suffix. A left click steps forward and a right click steps backward,
 * both wrapping around. Values are only stored here, and ButtonOptionApply applies them.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

namespace Mist
{
    [Dependency(typeof(Button))]
    [Dependency(typeof(TextArea))]
    public class ButtonOption : DoodadComponent
    {
        [Property]
        public string Option;

        private FieldInfo OptionField;
        private string[] OptionValues;
        private string FriendlyName;

        public override void Initialize()
        {
            base.Initialize();
            ConnectToSelf(Clickable.Events.MouseTriggered, this.OnMouseTriggered);

            SetOptionName(Option);
        }

        public override void Serialize(SerialStream serializer)
        {
            base.Serialize(serializer);

            serializer.Member("Option", ref Option, "Screen");
        }

        public void SetOptionName(string name)
        {
            var options = Options.GetOptions(Activity);
            var type = typeof(Options);

            OptionField = type.GetField(name);
            // For the default "Screen", this needs an int field Screen and a string[] field
            // ScreenOptions on Options. GetField returns null for names that are missing.
            OptionValues = (string[])type.GetField(name + "Options").GetValue(options);
            FriendlyName = name.AddSpacesToUpperCamelCase();

            UpdateValue();
        }

        void UpdateValue()
        {
            var options = Options.GetOptions(Activity);
            var value = (int)OptionField.GetValue(options);

            // The stored int indexes OptionValues directly, so it must lie between 0 and Length -
            // 1.
            Owner.Get<TextArea>().Text = FriendlyName + ": " + OptionValues[value];
        }

        private void OnMouseTriggered(ViewportMouseEvent e)
        {
            var options = Options.GetOptions(Activity);
            int value = (int)OptionField.GetValue(options);

            // With three values, a left click from 2 wraps to 0, and a right click from 0 wraps to
            // 2. Other mouse buttons leave the value unchanged but still rewrite it and refresh
            // the label.
            if (e.Button == MouseButton.Left)
            {
                value++;
                if (value >= OptionValues.Length)
                {
                    value = 0;
                }
            }
            else if (e.Button == MouseButton.Right)
            {
                value--;
                if (value < 0)
                {
                    value = OptionValues.Length - 1;
                }
            }

            // Only the field in memory changes here, and nothing is applied.
            OptionField.SetValue(options, value);
            UpdateValue();
        }
    }
}
