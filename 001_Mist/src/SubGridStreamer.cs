/*
 * Registers the doodad as a stream target of the space's PixelGrid, carrying its chunk radius, run
 * mode and distant-pixel settings. Whenever the grid handle is found or lost, it adds or removes
 * itself from the grid's StreamTargets and has the grid recompute the chunk indices near stream
 * sources, so the change applies at once. Handle refresh is hooked to the space in Initialize and
 * unhooked in Destroy.
 */
using Microsoft.Xna.Framework;

using System.Collections.Generic;





namespace Mist
{
	[Dependency(typeof(Transform2D))]
	public class SubGridStreamer : DoodadComponent
	{
		internal ComponentHandle<Transform2D> Transform;
		ComponentHandle<PixelGrid> Grid;
		
		[Property]
		public IntVec2 ChunkRadius;

		[Property]
		public ActivityMode RunMode;
		
		[Property]
		public bool UpdateDistantPixelsLess;
		
		public Vector2 UpdateDistantPixelWorldPosition = MathEx.InvalidVector2;

		public override void Initialize()
		{
			base.Initialize();
			
			Grid.OnFound += (grid) =>
				{
					grid.StreamTargets.Add(this);
					grid.ComputeChunkIndicesNearStreamSources();
				};
			Grid.OnLost += (grid) =>
				{
					grid.StreamTargets.Remove(this);
					grid.ComputeChunkIndicesNearStreamSources();
				};
			

			Space.OnRefreshHandles += RefreshHandles;
		}

		public override void Destroy()
		{
			base.Destroy();
			
			Space.OnRefreshHandles -= RefreshHandles;
		}
		
		public override void RefreshHandles(RefreshInfo info)
		{
			base.RefreshHandles(info);
			
			Transform.RefreshSibling(info);
			
			Grid.RefreshRemote(info, Space);
		}

		public override void Serialize(SerialStream serializer)
		{
			base.Serialize(serializer);
			
			serializer.Member("ChunkRadius", ref ChunkRadius, new IntVec2(1, 1));
			serializer.Member("RunMode", ref RunMode, ActivityMode.Game);
			serializer.Member("UpdateDistantPixelsLess", ref UpdateDistantPixelsLess, true);
		}
	}
}
