using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Mist.Tests
{
  [Collection("Game")]
  public class SoundTests
  {
    readonly TestGame Game;
    public SoundTests(GameFixture fixture)
    {
      Game = fixture.Game;
      var form = (Form)Control.FromHandle(Game.Window.Handle);
      form.Show(); form.Activate(); form.Focus(); Application.DoEvents();
    }

    MainGame Main { get { return Game.MainGame; } }
    Assets Assets { get { return Game.Engine.Get<Assets>(); } }
    List<SoundInstance> Playing { get { return Instances(Main.Activity.Get<SoundActivity>()); } }
    static List<SoundInstance> Instances(object owner) { return (List<SoundInstance>)owner.GetType().GetField("Instances", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner); }

    [Fact]
    public void TheMenuStreamsItsSongAndAButtonPlaysTheClickCueAtTheSfxVolume()
    {
      var menu = Game.Load("Game\\Menu.space");
      Game.Frames(40, 0.1f);
      var song = Main.Activity.Get<Jukebox>().CurrentSong;
      Assert.Equal("Game\\TitleFun.ogg", song.Name);
      Assert.IsType<DynamicSoundEffectInstance>(song.Effect);
      Assert.Equal(SoundState.Playing, song.State);
      Assert.Equal(0.5f, song.Effect.Volume, 3);

      var options = Options.GetOptions(Main.Activity);
      int sfx = options.SfxVolume;
      options.SfxVolume = 5;
      try { Game.Click(menu.FindDoodadByName("PixelDraw")); }
      finally { options.SfxVolume = sfx; }
      var click = Playing.Single(i => i.Name == "Game\\ButtonClick.ogg");
      Assert.Same(menu.Get<SoundSpace>(), click.SoundSpace);
      Assert.InRange(click.Volume, 0.4f, 0.6f);
      Assert.InRange(click.Effect.Pitch, -0.1f, 0.1f);
      Assert.Equal(click.Volume * 0.5f, click.Effect.Volume, 3);
      Thread.Sleep(500);
      Game.Frames(1);
      Assert.True(click.IsDisposed);
      Assert.DoesNotContain(click, Playing);
      Assert.DoesNotContain(click, Instances(menu.Get<SoundSpace>()));
      Game.Click(menu.FindDoodadByName("PixelDraw"));
      Game.Click(menu.FindDoodadByName("PixelDraw"));
      Game.Click(menu.FindDoodadByName("PixelDraw"));
    }

    [Fact]
    public void ANewSongFadesTheOldOneOutAndStartsInTheOverlap()
    {
      Game.Load("Game\\Menu.space");
      var jukebox = Main.Activity.Get<Jukebox>();
      var title = jukebox.CurrentSongResource;
      Game.Frames(40, 0.1f);
      var old = jukebox.CurrentSong;
      var song = (IHandle<ISoundResource>)Loaded.Game_Sounds_Song10;
      jukebox.Play(song, 0.8f);
      var next = jukebox.CurrentSong;
      Assert.True(next.IsLooped && next.IsMusic);
      Assert.Contains(old, jukebox.FadeOutSongs);
      // 0.1 s frames with a 3 s fade: the old song falls by 1/30 a frame and the new one waits
      // until less than the 0.5 s overlap of the old fade is left.
      Game.Frames(10, 0.1f);
      Assert.Equal(0, next.Volume);
      Assert.Equal(0.5f - 10 / 30f, old.Volume, 3);
      Game.Frames(10, 0.1f);
      Assert.True(next.Volume > 0);
      Game.Frames(30, 0.1f);
      Assert.True(old.IsDisposed);
      Assert.DoesNotContain(old, Playing);
      Assert.Equal(0.8f, next.Volume, 3);
      var options = Options.GetOptions(Main.Activity);
      options.MusicVolume = 5;
      try
      {
        jukebox.Play(song, 0.4f);
        Assert.Same(next, jukebox.CurrentSong);
        Game.Frames(20, 0.1f);
        Assert.Equal(0.2f, next.Effect.Volume, 3);
      }
      finally { options.MusicVolume = 10; }
      jukebox.Play(title, 0.5f);
      Game.Frames(40, 0.1f);
    }

    [Fact]
    public void APositionalSoundPansAndFadesWithItsDistanceToTheNearestListener()
    {
      var cue = (IHandle<ISoundResource>)Assets.LoadRequiredResource<SoundCueResource>("Game\\ButtonClick.soundCue");
      // The menu has no Listener2D: the space keeps its default listener at the origin.
      var menu = Game.Load("Game\\Menu.space");
      var sound = menu.Get<SoundSpace>().PlayAt(cue, new Vector3(300, 0, 0));
      Game.Frames(1);
      Assert.Equal(0.5f, sound.Effect.Pan, 3);
      Assert.Equal(sound.Volume * 0.5f, sound.Effect.Volume, 3);

      // In a level the camera's Listener2D takes its place.
      var level = Game.Load("Game\\Chapter1Section1.space");
      Game.Frames(2);
      var listener = level.Get<SoundSpace>().GetListeners().Single();
      var camera = level.FindDoodadByName("Camera").Get<Transform2D>();
      Assert.InRange(Vector3.Distance(new Vector3(camera.WorldPosition, camera.ZValue), listener.Position), 0, 1);
      sound = level.Get<SoundSpace>().PlayAt(cue, listener.Position + new Vector3(-150, 0, 0));
      Game.Frames(1);
      Assert.Equal(-0.25f, sound.Effect.Pan, 3);
      Assert.Equal(sound.Volume * 0.75f, sound.Effect.Volume, 3);
      Game.Load("Game\\Menu.space");
    }

    [Fact]
    public void PixelsPlayTheirSoundRampAndTheirCreationEvent()
    {
      var grid = Game.Load("Game\\Sandbox.space").Get<PixelGrid>();
      grid.Space.Get<BorderCreator>().ClearInnerSpace();
      var stone = PixelAssets.Get("Stone");
      var meta = stone.Value.Meta.Get<PixelMeta>();
      var ramps = meta.SoundRamps;
      var creation = meta.CreationSound;
      meta.SoundRamps = new List<PixelSoundRamp> { new PixelSoundRamp { MinimumPixels = 1, MaximumPixels = 100, Volume = 0.5f, PitchAtMaximum = 0.5f, Sound = (IHandle<ISoundResource>)Loaded.Game_Sounds_WaterLoop } };
      meta.CreationSound = Loaded.Game_PixelSoundEvents_Default;
      try
      {
        for (int x = 0; x < 10; ++x)
          for (int y = 0; y < 5; ++y)
            grid.AttemptCreatePixelAtPosition(stone, new IntVec2(x, y), PixelCreateMode.AlwaysOverwrite);
        Game.Frames(6);
        var created = Playing.First(i => i.Name == "Core\\Default.ogg");
        Assert.False(created.IsLooped);
        var ramp = Playing.Single(i => i.Name == "Game\\WaterLoop.ogg");
        Assert.True(ramp.IsLooped);
        Assert.Equal(0.5f * 49 / 99, ramp.Effect.Pitch, 3);
        grid.Space.Get<BorderCreator>().ClearInnerSpace();
        for (int i = 0; i < 600 && !ramp.IsDisposed; ++i)
          Game.Frames(1);
        Assert.True(ramp.IsDisposed);
      }
      finally
      {
        meta.SoundRamps = ramps;
        meta.CreationSound = creation;
      }
      Game.Load("Game\\Menu.space");
    }
  }
}
