/*
 * PixelInteractionDetails bundles what one pixel learns about another during an interaction, and
 * PixelInteractionHandler holds a callback. PixelComponent is the base for components on a pixel:
 * every context accessor goes through Owner cast to Pixel and its ParentGrid.
 */
using System;
using System.Collections.Generic;

namespace Mist
{
	public class PixelInteractionDetails
	{
		public InteractionFlags Flags;
		public Pixel OtherPixel;
		public FastRandom Rand;
		public PixelGrid Grid;
		public float ImpactImpulse;
		public bool IsFinalOut;
	}
	public class PixelInteractionHandler<DetailsType>
	{
		internal int IntrusiveIndex;
		public GetInteractionThreadedFn<DetailsType> GetInteractionCallback;
	}

	public abstract class PixelComponent : Component, IEngineReference, IActivityReference, ISpaceReference, IPixelInfo
	{
		public Engine Engine { get { return Pixel.ParentGrid.Engine; } }
		public Activity Activity { get { return Pixel.ParentGrid.Activity; } }
		public Space Space { get { return Pixel.ParentGrid.Space; } }
		public Pixel Pixel { get { return (Pixel)Owner; } }

		public PixelMeta PixelMeta { get { return Pixel.PixelMeta; } }
		public PixelGrid Grid { get { return Pixel.ParentGrid; } }

		/// <summary>
		/// Returning null adds nothing to Pixel.GetInfos; adding types to handledTypes hides later
		/// components of those types.
		/// </summary>
		public virtual string GetInfo(HashSet<Type> handledTypes)
		{
			return null;
		}

		public virtual float GetPerformanceCost()
		{
			return 1.0f;
		}

		public PixelChunk Chunk { get { return Pixel.Location.Chunk; } }

		public override void Serialize(SerialStream serializer)
		{
			// Owner comes from the top of ContextStack and is set before base.Serialize runs.
			if (serializer.Mode == SerialMode.Reading)
				Owner = (Pixel)serializer.ContextStack.Peek();

			base.Serialize(serializer);
		}
	}
}
