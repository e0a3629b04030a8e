/*
 * An abstract target that gives a world position and whether it still exists.
 */
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Other
{
	public abstract class DTarget
	{
		public abstract Vector3 Position { get; }

		public abstract bool Exists { get; }
	}
}
