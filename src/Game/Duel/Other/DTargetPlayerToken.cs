/*
 * Wraps a player token as a target. Position follows the token's transform on every read, and
 * Exists turns false once the token compares equal to null.
 */
using UnityEngine;
using Assets.Scripts.Game.Duel.Player;

namespace Assets.Scripts.Game.Duel.Other
{
	public class DTargetPlayerToken:DTarget
	{
		public DTargetPlayerToken(DPlayerToken token)
		{
			Token = token;
		}

		public DPlayerToken Token{ get; private set; }

		public override Vector3 Position
		{
			get { return Token.transform.position; }
		}

		public override bool Exists
		{
			get { return Token != null; }
		}
	}
}
