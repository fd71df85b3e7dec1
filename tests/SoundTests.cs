using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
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
      Game.Focus();
    }

    MainGame Main { get { return Game.MainGame; } }
    Assets Assets { get { return Game.Engine.Get<Assets>(); } }
    List<SoundInstance> Playing { get { return Instances(Main.Activity.Get<SoundActivity>()); } }
    static List<SoundInstance> Instances(object owner) { return (List<SoundInstance>)owner.GetType().GetField("Instances", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(owner); }

    /// <summary>A library "Bells": a 0.5 s silent Bell.wav, a cue of it and the click, a doodad playing both, a trigger with a sound.</summary>
    DirectoryInfo AddBells()
    {
      var dir = Directory.CreateDirectory(Path.Combine(GameFixture.Home, "Bells"));
      var wav = new MemoryStream();
      var w = new BinaryWriter(wav);
      w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 8000); w.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); w.Write(16);
      w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16);
      w.Write(Encoding.ASCII.GetBytes("data")); w.Write(8000); w.Write(new byte[8000]);
      File.WriteAllBytes(Path.Combine(dir.FullName, "Bell.wav"), wav.ToArray());
      File.WriteAllText(Path.Combine(dir.FullName, "Bells.soundCue"), "SoundCueResource{RandomSounds = SoundEffectList{[Bells\\\\Bell.wav] [Game\\\\ButtonClick.ogg]} VolumeVariation = [0.2] PitchVariation = [0.3]}\nMetaData{}\n");
      File.WriteAllText(Path.Combine(dir.FullName, "Bell.doodad"), "Doodad\n{\n  Name = [Bell]\n  Transform2D{}\n  SoundEmitter2D{MaxDopplerVelocity = [100]}\n" +
        "  PlaySound{Sound = [Bells\\\\Bells.soundCue]}\n  RepeatingSound{RepeatTime = [0.5] Sound = [Bells\\\\Bell.wav]}\n}\nMetaData{}\n");
      File.WriteAllText(Path.Combine(dir.FullName, "Chime.doodad"), "Doodad\n{\n  Transform2D{}\n  BoxCollider{Dimensions = [64, 64]}\n  ActionUpdater{}\n" +
        "  Trigger{NumberOfRuns = [1] TriggerOnEnter = [False] RepeatTime = [0] RepeatOnlyWhenTouching = [False] Sound = [Bells\\\\Bell.wav] SoundVolume = [0.5]}\n}\nMetaData{}\n");
      Assets.AddContentLibrary(dir, "Bells");
      return dir;
    }

    [Fact]
    public void AWavLoadsAndACuePicksAmongItsSoundsWithVolumeAndPitchVariation()
    {
      var dir = AddBells();
      try
      {
        var cue = Assets.LoadRequiredResource<SoundCueResource>("Bells\\Bells.soundCue").Value;
        var rolls = Enumerable.Range(0, 100).Select(i => cue.Evaluate()).ToList();
        var names = rolls.Select(r => r.Sound.Value.Identifier.FullLibraryName).ToList();
        Assert.Equal(new[] { "Bells\\Bell.wav", "Game\\ButtonClick.ogg" }, names.Distinct().OrderBy(n => n));
        // Three rolls against the last index make a repeat about one time in eight, not one in two.
        Assert.InRange(Enumerable.Range(1, 99).Count(i => names[i] == names[i - 1]), 0, 30);
        Assert.All(rolls, r => { Assert.InRange(r.Volume, 0.3f, 0.7f); Assert.InRange(r.Pitch, -0.3f, 0.3f); });
        Assert.True(rolls.Select(r => r.Volume).Distinct().Count() > 50 && rolls.Select(r => r.Pitch).Distinct().Count() > 50);

        var wav = Assets.LoadRequiredResource<SoundEffectResource>("Bells\\Bell.wav");
        Assert.IsType<WaveSoundEffectResource>(wav.Value);
        // The editor's Test action plays the effect at its base volume.
        wav.Value.Test();
        var testing = (SoundInstance)typeof(SoundEffectResource).GetField("TestingInstance", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wav.Value);
        Assert.Equal(SoundState.Playing, testing.State);
        Assert.Equal(1, testing.Effect.Volume);
        wav.Value.Stop();
        var bell = Game.Load("Game\\Menu.space").Get<SoundSpace>().PlayAt((IHandle<ISoundResource>)wav, Vector3.Zero);
        Game.Frames(1);
        Assert.Equal(SoundState.Playing, bell.State);
        Thread.Sleep(600);
        Game.Frames(1);
        Assert.True(bell.IsDisposed);
        Assert.DoesNotContain(bell, Playing);
      }
      finally { Assets.RemoveContentLibrary(dir); }
    }

    [Fact]
    public void AnEmitterDoodadPlaysRepeatsAndClampsItsDopplerVelocityLikeTheCameraListener()
    {
      var dir = AddBells();
      try
      {
        var level = Game.Load("Game\\Chapter1Section1.space");
        Game.Frames(10);
        var bell = level.Create(Assets.LoadRequiredResource<CloneableResource<Doodad>>("Bells\\Bell.doodad"));
        var emitter = bell.Get<SoundEmitter2D>();
        // PlaySound's cue waits, silent, for the emitter's first update to know where it is.
        var first = emitter.Instances.Single();
        Assert.False(first.WasStarted);
        Game.Frames(1);
        Assert.Equal(SoundState.Playing, first.State);
        Game.Frames(31);
        var repeat = emitter.Instances.Last();
        Assert.NotSame(first, repeat);
        Assert.Equal("Bells\\Bell.wav", repeat.Name);
        Assert.Equal(SoundState.Playing, repeat.State);
        Game.Frames(30);
        Assert.NotSame(repeat, emitter.Instances.Last());
        Assert.Equal("Bells\\Bell.wav", emitter.Instances.Last().Name);

        var audio = (AudioEmitter)typeof(SoundEmitter2D).GetField("Emitter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(emitter);
        var transform = bell.Get<Transform2D>();
        // One unit in a 1/60 s frame is 60 units a second; five are 300, held to MaxDopplerVelocity.
        transform.WorldPosition += new Vector2(1, 0);
        Game.Frames(1);
        Assert.Equal(60, audio.Velocity.X, 1);
        transform.WorldPosition += new Vector2(0, -5);
        Game.Frames(1);
        Assert.Equal(new Vector3(0, -100, 0), audio.Velocity);

        var listener = (AudioListener)typeof(Listener2D).GetField("Listener", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(level.FindDoodadByName("Camera").Get<Listener2D>());
        // The camera eases after the player (half the gap each frame), far above MaxDopplerVelocity.
        level.FindDoodadByName("Player").Get<Transform2D>().WorldPosition += new Vector2(50, 0);
        Game.Frames(3);
        Assert.Equal(10, listener.Velocity.Length(), 3);
        Assert.True(listener.Velocity.X > 0);

        var sounds = emitter.Instances.ToList();
        bell.Destroy();
        Game.Frames(1);
        Assert.All(sounds, s => { Assert.True(s.IsDisposed); Assert.DoesNotContain(s, Playing); });
      }
      finally { Assets.RemoveContentLibrary(dir); }
      Game.Load("Game\\Menu.space");
    }

    [Fact]
    public void TheHelicopterEngineRisesWithItsSpeedOnlyWhileFlown()
    {
      var level = Game.Load("Game\\Chapter1Section1.space");
      var helicopter = level.FindDoodadByName("Helicopter");
      var engine = helicopter.Get<SoundEmitter2D>().Instances.Single();
      Assert.Equal("Game\\HelicopterIdleLoop.ogg", engine.Name);
      Game.Frames(30);
      Assert.True(engine.IsLooped && engine.State == SoundState.Playing);
      Assert.Equal(0.5f, engine.Volume, 3);
      Assert.Equal(0, engine.Pitch, 3);

      var player = level.FindDoodadByName("Player");
      player.Get<Transform2D>().WorldPosition = new Vector2(960, 30);
      Game.Frames(30);
      Game.Key(Microsoft.Xna.Framework.Input.Keys.F);
      Game.Hold(Microsoft.Xna.Framework.Input.Keys.W, true);
      Game.Frames(30);
      var speed = helicopter.Get<PixelBody>().LinearVelocity.Length();
      Assert.True(speed > 20);
      Assert.InRange(engine.Pitch, 0.05f, 0.8f);
      Assert.InRange(engine.Volume, 0.51f, 0.8f);
      Assert.InRange(engine.Effect.Pitch, 0.05f, 0.8f);
      Game.Key(Microsoft.Xna.Framework.Input.Keys.F);
      Game.Hold(Microsoft.Xna.Framework.Input.Keys.W, false);
      // Left alone it falls back to idle, whatever its speed.
      Game.Frames(40);
      Assert.Equal(0, engine.Pitch, 2);
      Assert.Equal(0.5f, engine.Volume, 2);
      Game.Load("Game\\Menu.space");
    }

    [Fact]
    public void TriggersAndTheJukeboxTriggerPlayTheirSongsAndSounds()
    {
      var dir = AddBells();
      try
      {
        var level = Game.Load("Game\\Chapter3Section2.space");
        var jukebox = Main.Activity.Get<Jukebox>();
        // The level's Music trigger runs once on its first update.
        Assert.True(Game.Until(() => jukebox.CurrentSong.Name == "Game\\Belong.ogg", 10));
        Assert.Equal(0.5f, jukebox.TargetVolume, 3);

        // A JukeboxTrigger plays its song when a respawnable doodad, the player, starts touching it.
        var box = level.Create(Assets.LoadRequiredResource<CloneableResource<Doodad>>("Game\\TriggerJukebox.doodad"));
        box.Get<Transform2D>().WorldPosition = level.FindDoodadByName("Player").Get<Transform2D>().WorldPosition;
        Assert.True(Game.Until(() => jukebox.CurrentSong.Name == "Game\\Determined.ogg", 30));

        // A Sound trigger plays at its own place, at its SoundVolume.
        var chime = level.Create(Assets.LoadRequiredResource<CloneableResource<Doodad>>("Bells\\Chime.doodad"));
        SoundInstance sound = null;
        Assert.True(Game.Until(() => (sound = Instances(level.Get<SoundSpace>()).FirstOrDefault(i => i.Name == "Bells\\Bell.wav")) != null, 10));
        Assert.Equal(0.5f, sound.Volume, 3);
        Assert.Contains(sound, Playing);
      }
      finally { Assets.RemoveContentLibrary(dir); }
      Game.Load("Game\\Menu.space");
      Game.Frames(40, 0.1f);
      Assert.Equal("Game\\TitleFun.ogg", Main.Activity.Get<Jukebox>().CurrentSong.Name);
    }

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
