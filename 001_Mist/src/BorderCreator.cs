/*
 * Fills every pixel outside a rectangle centred on the origin with a border pixel archetype as
 * each chunk of the sibling PixelGrid is generated, and can empty that rectangle's interior on
 * demand. Initialize attaches the generation handler to the grid. The same HalfExtentBounds value
 * drives both the fill test and the clearing loop, so the two cover complementary areas.
 */
using System;

namespace Mist
{
    [Dependency( typeof( PixelGrid ) )]
    public class BorderCreator : SpaceComponent
    {
        [Property]
        public IntVec2 HalfExtentBounds;

        [Property]
        public IHandle<CloneableResource<Pixel>> Border;

        public override void Initialize()
        {
            base.Initialize();
            Owner.Get<PixelGrid>().ThreadedGenerateChunk += OnThreadedGenerate;
        }

        private void OnThreadedGenerate( PixelContext context )
        {
            // Chunk index times chunk size gives the chunk's first cell in world pixel
            // coordinates; e.g. with a size of 32, index (-1,0) starts at (-32,0).
            IntVec2 offset = context.Chunk.Index * PixelChunk.Size;
            for( int y = 0; y < PixelChunk.Size; y++ )
            {
                for( int x = 0; x < PixelChunk.Size; x++ )
                {
                    IntVec2 current = offset + new IntVec2( x, y );

                    // Bounds are inclusive: with the default X extent of 130, columns -130 through
                    // 130 stay empty and column 131 gets a border pixel.
                    if( current.X < -HalfExtentBounds.X || current.X > HalfExtentBounds.X ||
                        current.Y < -HalfExtentBounds.Y || current.Y > HalfExtentBounds.Y )
                        context.ThreadedCreatePixel( Border, current );
                }
            }
        }

        public void ClearInnerSpace()
        {
            PixelGrid grid = Owner.Get<PixelGrid>();
            // Walks the same inclusive rectangle the border test leaves empty, destroying whatever
            // occupies each cell.
            for( int y = -HalfExtentBounds.Y; y <= HalfExtentBounds.Y; y++ )
            {
                for( int x = -HalfExtentBounds.X; x <= HalfExtentBounds.X; x++ )
                {
                    grid.DestroyPixelAtPosition( new IntVec2( x, y ) );
                }
            }
        }

        public override void Serialize( SerialStream serializer )
        {
            base.Serialize( serializer );
            serializer.Member<IntVec2>( "HalfExtentBounds", ref HalfExtentBounds, new IntVec2( 130, 72 ) );
            serializer.Member<IHandle<CloneableResource<Pixel>>>( "Border", ref Border, PixelAssets.DefaultBlock );
        }
    }
}
