using Microsoft.Xna.Framework;
using Mist;
using System;

namespace Mist
{
	/// <summary>
	/// Invalid uses MaxValue distances so closest and within-range comparisons fail without
	/// checking IsValid; its Vector and positions stay zero.
	/// </summary>
	public struct Difference
	{
		public Vector2 Vector;
		public Single Distance;
		public Single HorizontalDistance;
		public Single VerticalDistance;
		public Boolean IsValid;

		public Vector2 PositionA;
		public Vector2 PositionB;

		public static readonly Difference Invalid = new Difference()
		{
			IsValid = false,
			Distance = Single.MaxValue,
			HorizontalDistance = Single.MaxValue,
			VerticalDistance = Single.MaxValue
		};
	}

	public static class Gameplay
	{
		/// <summary>
		/// Null or dead transforms return the origin, which is indistinguishable from a real
		/// position at zero.
		/// </summary>
		public static Vector2 GetWorldPositionOrZero(Transform2D tx)
		{
			
			if (tx == null || !tx.IsAlive)
			{
				return Vector2.Zero;
			}
			return tx.WorldPosition;
		}

		public static Vector2 GetWorldPositionOrZero(Doodad doodad)
		{
			// The doodad is not null-checked here, unlike the GetDifferenceFromTo overloads.
			return GetWorldPositionOrZero(doodad.Get<Transform2D>());
		}

		/// <summary>
		/// Vector points from A to B. Example: A(1,2), B(4,6) give Vector (3,4), Distance 5,
		/// HorizontalDistance 3, VerticalDistance 4.
		/// </summary>
		public static Difference GetDifferenceFromTo(Vector2 aWorldPosition, Vector2 bWorldPosition)
		{
			return new Difference()
			{
				Distance = Vector2.Distance(aWorldPosition, bWorldPosition),
				HorizontalDistance = Math.Abs(aWorldPosition.X - bWorldPosition.X),
				VerticalDistance = Math.Abs(aWorldPosition.Y - bWorldPosition.Y),
				Vector = bWorldPosition - aWorldPosition,
				IsValid = true,

				PositionA = aWorldPosition, 
				PositionB = bWorldPosition
			};
		}

		public static Difference GetDifferenceFromTo(Transform2D aTx, Vector2 bWorldPosition)
		{
			if (aTx == null || !aTx.IsAlive)
			{
				return Difference.Invalid;
			}
			return GetDifferenceFromTo(aTx.WorldPosition, bWorldPosition);
		}

		public static Difference GetDifferenceFromTo(Vector2 aWorldPosition, Transform2D bTx)
		{
			if (bTx == null || !bTx.IsAlive)
			{
				return Difference.Invalid;
			}
			return GetDifferenceFromTo(aWorldPosition, bTx.WorldPosition);
		}

		public static Difference GetDifferenceFromTo(Transform2D aTx, Transform2D bTx)
		{
			if (aTx == null || bTx == null || !aTx.IsAlive || !bTx.IsAlive)
			{
				return Difference.Invalid;
			}

			return GetDifferenceFromTo(aTx.WorldPosition, bTx.WorldPosition);
		}

		/// <summary>
		/// The transform from Get is checked again by the Transform2D overload, so a null or dead
		/// transform also yields Invalid.
		/// </summary>
		public static Difference GetDifferenceFromTo(Doodad a, Vector2 bWorldPosition)
		{
			if (a == null || !a.IsAlive)
			{
				return Difference.Invalid;
			}
			return GetDifferenceFromTo(a.Get<Transform2D>(), bWorldPosition);
		}

		public static Difference GetDifferenceFromTo(Vector2 aWorldPosition, Doodad b)
		{
			if (b == null || !b.IsAlive)
			{
				return Difference.Invalid;
			}
			var bTx = b.Get<Transform2D>();

			return GetDifferenceFromTo(aWorldPosition, bTx);
		}

		public static Difference GetDifferenceFromTo(Transform2D aTx, Doodad b)
		{
			if (aTx == null || b == null || !aTx.IsAlive || !b.IsAlive)
			{
				return Difference.Invalid;
			}
			var bTx = b.Get<Transform2D>();

			return GetDifferenceFromTo(aTx, bTx);
		}

		public static Difference GetDifferenceFromTo(Doodad a, Transform2D bTx)
		{
			if (a == null || bTx == null || !a.IsAlive || !bTx.IsAlive)
			{
				return Difference.Invalid;
			}
			
			return GetDifferenceFromTo(a.Get<Transform2D>(), bTx);
		}

		public static Difference GetDifferenceFromTo(Doodad a, Doodad b)
		{
			if (a == null || b == null || !a.IsAlive || !b.IsAlive)
			{
				return Difference.Invalid;
			}
			var aTx = a.Get<Transform2D>();
			var bTx = b.Get<Transform2D>();
			
			return GetDifferenceFromTo(aTx, bTx);
		}
	}
}
