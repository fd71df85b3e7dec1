/*
 * Feeds decoded vorbis audio to a dynamic sound instance each time it raises its buffer-needed
 * event. Each event decodes three chunks through SoundAssets.ReadSamplesIntoStream, which turns
 * the float samples into 16-bit bytes in MemoryStream. The chunks are appended to a
 * DynamicAbstraction, which submits them as one buffer when the using block disposes it. When
 * decoding yields no samples, a looped sound rewinds to the start, while any other sound is padded
 * with silence from then on.
 */
using NVorbis;
using System;
using System.IO;

namespace Mist
{
   /// <summary>
   /// Collects audio chunks and submits them to a dynamic sound instance as a single buffer when disposed
   /// </summary>
   public struct DynamicAbstraction : IDisposable
   {
      /// <summary>
      /// The number of samples decoded per chunk
      /// </summary>
      public const int ChunkSamples = 4250;

      /// <summary>
      /// The length of a decoded chunk in bytes
      /// </summary>
      public const int ChunkLengthBytes = 8500;

      public DynamicAbstraction(Microsoft.Xna.Framework.Audio.DynamicSoundEffectInstance instance)
      {
         DynamicInstance = instance;
         // The initial capacity is only a starting size; three full chunks come to 25500 bytes, so
         // the stream grows as needed.
         Stream = new MemoryStream(ChunkLengthBytes * 2);
         Writer = new BinaryWriter(Stream);
      }

      public void SubmitBuffer(byte[] buffer, int offset, int length)
      {
         Writer.Write(buffer, offset, length);
      }

      public void Dispose()
      {
         // GetBuffer can return an array longer than the data written, so only the first
         // Stream.Length bytes are submitted.
         byte[] buffer = Stream.GetBuffer();
         DynamicInstance.SubmitBuffer(buffer, 0, (int)Stream.Length);
         Stream.Dispose();
         Writer.Dispose();
      }

      private Microsoft.Xna.Framework.Audio.DynamicSoundEffectInstance DynamicInstance;
      private MemoryStream Stream;
      private BinaryWriter Writer;
   }

   /// <summary>
   /// Streams decoded vorbis data into a dynamic sound instance whenever it needs more audio
   /// </summary>
   public class DynamicSoundBuffer
   {
      //********************************
      // Properties

      public float[] FloatBuffer = new float[DynamicAbstraction.ChunkSamples];
      /// <summary>
      /// 4250 samples at two bytes per 16-bit sample gives the 8500 bytes in each chunk.
      /// </summary>
      public byte[] ByteBuffer = new byte[DynamicAbstraction.ChunkLengthBytes];
      public System.IO.MemoryStream MemoryStream = new System.IO.MemoryStream(DynamicAbstraction.ChunkLengthBytes);
      public static readonly byte[] Silence = new byte[DynamicAbstraction.ChunkLengthBytes];

      public Microsoft.Xna.Framework.Audio.DynamicSoundEffectInstance DynamicInstance = null;
      public SoundInstance SoundInstance = null;
      public NVorbis.VorbisReader Decoder = null;
      public System.IO.Stream OggStream = null;
      public bool ReachedEnd = false;

      public void OnBufferNeeded(object sender, System.EventArgs e)
      {
         if (DynamicInstance == null)
         {
            return;
         }

         using (DynamicAbstraction dynamicAbstraction = new DynamicAbstraction(DynamicInstance))
         {
            for (int i = 0; i < 3; ++i)
            {
               if (ReachedEnd)
               {
                  dynamicAbstraction.SubmitBuffer(Silence, 0, Silence.Length);
               }
               else
               {
                  if (SoundAssets.ReadSamplesIntoStream(Decoder, FloatBuffer, MemoryStream))
                  { 
                     byte[] buffer = MemoryStream.GetBuffer();
                     dynamicAbstraction.SubmitBuffer(buffer, 0, (int)MemoryStream.Length);
                     // Emptying the stream keeps each chunk from carrying the bytes of the chunks
                     // before it.
                     MemoryStream.SetLength(0);
                  }
                  else
                  {
                     if (SoundInstance.IsLooped)
                     {
                        // The file stream and the decoder position are both reset so that decoding
                        // starts again from the beginning.
                        OggStream.Position = 0;
                        Decoder.DecodedPosition = 0;
                     }
                     else
                     {
                        ReachedEnd = true;
                     }

                     // Retrying this slot means each event still submits three chunks, taken
                     // either from the rewound file or from silence.
                     i--;
                  }
               }
            }
         }
      }
   }
}
