/*
 * Makes a TextArea editable. A separate cursor doodad marks an insertion point, keyboard events
 * edit the text around it, and clicks or drags move it. LastPosition is the single insertion state
 * every handler reads and writes, and each edit ends with UpdateCursorPosition so the cursor
 * follows. A per-update timer blinks the cursor, and any mouse placement restarts the blink with
 * the cursor shown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Mist
{
  [Dependency(typeof(TextArea))]
  [Dependency(typeof(Clickable))]
  [AutoSerialize]
  public class TextEditor : DoodadComponent
  {
    TextArea TextArea;

    #region Properties
    [Property]
    [AutoSerialize]
    public IHandle<CloneableResource<Doodad>> CursorArchetype = EngineAssets.CursorDoodad;

    [Property]
    [AutoSerialize]
    public bool AllowNewline = false;

    [Property]
    [AutoSerialize]
    public float BlinkSeconds = 0.5f;
    #endregion

    CharacterPosition LastPosition;
    float LastBlinkTime;

    // Cursor
    Doodad Cursor;
    Transform2D CursorTransform;
    StandardGraphic CursorGraphic;

    public override void Initialize()
    {
      base.Initialize();

      // TextArea must be fetched and the cursor doodad created before UpdateCursorPosition, which
      // needs both. The caret starts after the last character.
      TextArea = Get<TextArea>();
      Cursor = Space.Create(CursorArchetype);
      CursorTransform = Cursor.Get<Transform2D>();
      CursorGraphic = Cursor.Get<StandardGraphic>();

      LastPosition.Character = TextArea.Text.Length;
      UpdateCursorPosition();

      var keyboard = Engine.Get<InputKeyboard>();
      // Typed keys carry text and navigation, raw key presses carry the Ctrl shortcuts, and the
      // space update drives the blink.
      ConnectTo<KeyTypedEvent>(keyboard, InputKeyboard.Events.KeyTyped, OnKeyTyped, null);
      ConnectTo<RawKeyboardEvent>(keyboard, InputKeyboard.Events.RawKeyTriggered, OnKeyTriggered, null);
      ConnectTo<SpaceUpdateEvent>(Space, Space.Events.Update, OnSpaceUpdate, null);
      ConnectToSelf<ViewportMouseEvent>(Clickable.Events.MouseTriggered, OnMouseMoveCursor, null);
      ConnectToSelf<ViewportMouseEvent>(Clickable.Events.MouseReleased, OnMouseMoveCursor, null);
      ConnectToSelf<ViewportMouseEvent>(Clickable.Events.MouseHover, OnMouseHover, null);
    }

    void OnMouseMoveCursor(ViewportMouseEvent e)
    {
      // Restarting the blink clock with the cursor shown keeps it visible right after a click
      // instead of mid-blink.
      LastBlinkTime = Space.UnscaledTimeAlive;
      CursorGraphic.Visible = true;
      LastPosition = TextArea.GetCharacterFromWorldPosition(e.HitPosition.ToVector2());
      UpdateCursorPosition();
    }

    void OnMouseHover(ViewportMouseEvent e)
    {
      if(e.LeftButtonDown)
      {
        // Not perfect as it triggers 1 update behind
        OnMouseMoveCursor(e);
      }
    }

    void OnSpaceUpdate(SpaceUpdateEvent e)
    {
      // Toggles once per BlinkSeconds elapsed on the unscaled clock. At the default of 0.5, the
      // cursor is shown for half a second, then hidden for half a second.
      if(e.UnscaledTimeAlive - LastBlinkTime > BlinkSeconds)
      {
        CursorGraphic.Visible = !CursorGraphic.Visible;
        LastBlinkTime = e.UnscaledTimeAlive;
      }
    }

    void OnKeyTriggered(RawKeyboardEvent e)
    {
      if((e.Modifiers & KeyModifiers.Control) != 0)
      {
        if(e.Key == Microsoft.Xna.Framework.Input.Keys.V)
        {
          var currentText = TextArea.Text;
          // Inserts clipboard text at the caret and moves the caret past it: "ad" with the caret
          // at 1 and "bc" copied gives "abcd", with the caret at 3.
          var newText = currentText.Substring(0, LastPosition.Character) + Clipboard.Text + currentText.Substring(LastPosition.Character, currentText.Length - LastPosition.Character);
          LastPosition.Character += Clipboard.Text.Length;
          TextArea.Text = newText;
          UpdateCursorPosition();
        }
        else if(e.Key == Microsoft.Xna.Framework.Input.Keys.C)
        {
          // Copies the entire text, since no selection state is kept.
          Clipboard.Text = TextArea.Text;
        }
      }
    }

    void OnKeyTyped(KeyTypedEvent e)
    {
      var currentText = TextArea.Text;
      var newText = currentText;
      // Cleared on every keystroke and set only after a newline insert, so it reflects just the
      // latest edit.
      LastPosition.NextLine = false;

      if((e.Mode & KeyTypedModes.Special) != 0)
      {
        switch(e.Special)
        {
        case SpecialKey.Left:
          if(LastPosition.Character > 0)
            LastPosition.Character--;
          break;

        case SpecialKey.Right:
          if(LastPosition.Character < currentText.Length)
            LastPosition.Character++;
          break;

        case SpecialKey.Backspace:
          if(LastPosition.Character > 0)
          {
            // Removes the character before the caret: "abc" with the caret at 2 becomes "ac", with
            // the caret at 1. Delete below removes the one after and leaves the caret in place.
            newText = currentText.Substring(0, LastPosition.Character - 1) + currentText.Substring(LastPosition.Character, currentText.Length - LastPosition.Character);
            LastPosition.Character--;
          }
          break;

        case SpecialKey.Delete:
          if(LastPosition.Character < currentText.Length)
          {
            newText = currentText.Substring(0, LastPosition.Character) + currentText.Substring(LastPosition.Character + 1, currentText.Length - LastPosition.Character - 1);
          }
          break;

        case SpecialKey.NewLine:
          if(AllowNewline)
          {
            newText = currentText.Substring(0, LastPosition.Character) + "\n" + currentText.Substring(LastPosition.Character, currentText.Length - LastPosition.Character);
            LastPosition.Character++;
            LastPosition.NextLine = true;
          }
          break;
        }
      }

      // Applied after the special-key edit and onto newText, so both changes survive if one event
      // carries both modes.
      if((e.Mode & KeyTypedModes.UnicodeCharacter) != 0)
      {
        newText = newText.Substring(0, LastPosition.Character) + e.Character.ToString() + newText.Substring(LastPosition.Character, newText.Length - LastPosition.Character);
        LastPosition.Character++;
      }

      TextArea.Text = newText;
      UpdateCursorPosition();
    }

    void UpdateCursorPosition()
    {
      var worldPosition = TextArea.GetWorldPositionFromCharacter(LastPosition);
      CursorTransform.WorldPosition = worldPosition;
    }
  }
}
