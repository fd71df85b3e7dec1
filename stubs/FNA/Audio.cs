// Stands in for the XNA 4.0 API (FNA): silent sound that keeps its timing.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Microsoft.Xna.Framework.Audio
{
  public enum AudioChannels { Mono = 1, Stereo = 2 }
  public enum SoundState { Playing, Paused, Stopped }

  public class AudioEmitter
  {
    public Vector3 Position { get; set; }
    public Vector3 Velocity { get; set; }
    public float DopplerScale { get; set; } = 1;
  }

  public class AudioListener
  {
    public Vector3 Position { get; set; }
    public Vector3 Velocity { get; set; }
  }

  public class SoundEffect
  {
    readonly TimeSpan duration;

    SoundEffect(TimeSpan duration) { this.duration = duration; }

    // 16-bit PCM: the length follows from the byte count, the rate and the channels.
    public SoundEffect(byte[] buffer, int sampleRate, AudioChannels channels)
      : this(TimeSpan.FromSeconds((double)buffer.Length / (sampleRate * (int)channels * 2))) { }

    public static float DistanceScale { set { } }
    public static float DopplerScale { set { } }
    public string Name { set { } }

    public SoundEffectInstance CreateInstance() { return new SoundEffectInstance(duration); }

    // Reads the RIFF chunks of a WAV file: "fmt " gives the rate and block size, "data" the length.
    public static SoundEffect FromStream(Stream stream)
    {
      var reader = new BinaryReader(stream);
      reader.ReadBytes(12);
      int sampleRate = 0, blockAlign = 0;
      while (true)
      {
        string id = Encoding.ASCII.GetString(reader.ReadBytes(4));
        int size = reader.ReadInt32();
        if (id == "data")
          return new SoundEffect(TimeSpan.FromSeconds((double)size / (sampleRate * blockAlign)));
        var chunk = reader.ReadBytes(size + (size & 1));
        if (id == "fmt ")
        {
          sampleRate = BitConverter.ToInt32(chunk, 4);
          blockAlign = BitConverter.ToInt16(chunk, 12);
        }
      }
    }
  }

  // Playing turns into Stopped once the sound's length has played, unless it loops.
  public class SoundEffectInstance : IDisposable
  {
    readonly TimeSpan duration;
    internal readonly Stopwatch Clock = new Stopwatch();
    internal SoundState CurrentState = SoundState.Stopped;

    internal SoundEffectInstance(TimeSpan duration) { this.duration = duration; }

    public bool IsLooped { get; set; }
    public float Volume { get; set; } = 1;
    public float Pitch { get; set; }
    public float Pan { get; set; }
    public bool IsDisposed { get; private set; }

    public SoundState State
    {
      get
      {
        Check();
        return CurrentState;
      }
    }

    internal virtual void Check()
    {
      if (CurrentState == SoundState.Playing && !IsLooped && Clock.Elapsed >= duration)
        Stop();
    }

    public virtual void Play()
    {
      Check();
      if (CurrentState == SoundState.Stopped)
        Clock.Reset();
      Clock.Start();
      CurrentState = SoundState.Playing;
    }

    public void Pause()
    {
      Check();
      if (CurrentState != SoundState.Playing)
        return;
      Clock.Stop();
      CurrentState = SoundState.Paused;
    }

    public void Resume()
    {
      if (CurrentState != SoundState.Paused)
        return;
      Clock.Start();
      CurrentState = SoundState.Playing;
    }

    public void Stop() { Stop(true); }

    public virtual void Stop(bool immediate)
    {
      Clock.Reset();
      CurrentState = SoundState.Stopped;
    }

    public void Dispose()
    {
      Stop();
      IsDisposed = true;
    }
  }

  // Plays its queued buffers by the clock and asks for more (BufferNeeded) while two or fewer are left.
  public class DynamicSoundEffectInstance : SoundEffectInstance
  {
    static readonly List<DynamicSoundEffectInstance> playing = new List<DynamicSoundEffectInstance>();
    readonly Queue<double> buffers = new Queue<double>();
    readonly double bytesPerSecond;
    TimeSpan checkedAt;
    double played;

    public DynamicSoundEffectInstance(int sampleRate, AudioChannels channels) : base(TimeSpan.Zero)
    {
      bytesPerSecond = sampleRate * (int)channels * 2;
    }

    public event EventHandler<EventArgs> BufferNeeded;

    public void SubmitBuffer(byte[] buffer, int offset, int count)
    {
      lock (buffers)
        buffers.Enqueue(count / bytesPerSecond);
    }

    internal override void Check()
    {
      lock (buffers)
      {
        if (CurrentState != SoundState.Playing)
          return;
        var now = Clock.Elapsed;
        played += (now - checkedAt).TotalSeconds;
        checkedAt = now;
        while (buffers.Count > 0 && played >= buffers.Peek())
          played -= buffers.Dequeue();
        if (buffers.Count == 0)
          played = 0;
        if (buffers.Count <= 2)
          BufferNeeded?.Invoke(this, EventArgs.Empty);
      }
    }

    public override void Play()
    {
      if (CurrentState == SoundState.Stopped)
        checkedAt = TimeSpan.Zero;
      base.Play();
      lock (playing)
        if (!playing.Contains(this))
          playing.Add(this);
      Check();
    }

    public override void Stop(bool immediate)
    {
      base.Stop(immediate);
      lock (buffers)
      {
        buffers.Clear();
        played = 0;
      }
      lock (playing)
        playing.Remove(this);
    }

    // Called by the game loop every tick, as XNA's framework dispatcher does.
    internal static void Pump()
    {
      DynamicSoundEffectInstance[] list;
      lock (playing)
        list = playing.ToArray();
      foreach (var instance in list)
        instance.Check();
    }
  }
}
