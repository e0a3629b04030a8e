/*
 * Holds a reference to a player token for this partial MonoBehaviourBase class; this file declares
 * no other members, and all its other regions are empty.
 */
using Assets.Scripts.Game.Duel.Other;
using Assets.Scripts.Game.Duel.UI;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Player {
	public partial class DTokenRangedAttackControl : MonoBehaviourBase {

		#region Serialized Fields

		#endregion

		#region Prefabs

		#endregion

		#region Variables

		private DPlayerToken token;

		#endregion

		#region Computed Variables

		#endregion

		#region Initialization

		#endregion

		#region Runtime
		#endregion
	}
}
