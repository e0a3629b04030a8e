/*
 * Holds the inspector-set definition of one token class and exposes it read-only: its type, name,
 * symbol, description, two colours, a health multiplier, three multiplier ranges and five boolean
 * switches. DPlayer creates one instance of such a prefab for each token and matches instances
 * back to their prefabs through ClassType. Nothing here checks or derives a value, so inspector
 * values reach callers unchanged.
 */
using System;
using UnityEngine;
using Assets.Scripts.Audio;
using Assets.Scripts.Data;
using Assets.Scripts.HelperBehaviours;

namespace Assets.Scripts.Game.Duel.Player
{
	public class DPlayerClass:MonoBehaviourBase
	{
		/// <summary>
		/// DPlayer's prefab lookup takes the first prefab whose type matches, so prefabs sharing a
		/// type cannot be told apart there.
		/// </summary>
		public enum Type
		{
			Attacker,
			Guard,
			Marksman,
			Ninja,
			Spy
		}

		[SerializeField]
		Type classType;

		[SerializeField]
		string className;

		[SerializeField]
		Sprite classSymbol;

		/// <summary>
		/// Multiline makes the inspector show a multi-line text box for this string.
		/// </summary>
		[Multiline]
		[SerializeField]
		string description;

		[SerializeField]
		float healthBaseMultiplier;

		[SerializeField]
		BetweenFloat meleeAttackBaseMultiplier;

		[SerializeField]
		BetweenFloat rangeAttackBaseMultiplier;

		[SerializeField]
		BetweenFloat counterAttackBaseMultiplier;

		[SerializeField]
		bool jumpAwayBeforeAttack;

		[SerializeField]
		bool identifyEnemyOnMeleeAttack;

		[SerializeField]
		bool identifyEnemyOnAttacked;

		[SerializeField]
		bool identifyEnemyOnRangedSightAtBeginning;

		[SerializeField]
		bool identifyEnemyOnRangedSightAtEnd;

		[SerializeField]
		Color classColor=Color.white;

		[SerializeField]
		Color backgroundColor=Color.white;

		public Type ClassType { get { return classType; } }
		public string ClassName { get { return className; } }
		public Sprite ClassSymbol { get { return classSymbol; } }
		public string Description { get { return description; } }
		public Color ClassColor { get { return classColor; } }
		public Color BackgroundColor { get { return backgroundColor; } }

		/// <summary>
		/// These values are read by other code that applies them to a token's health and attacks;
		/// this class only stores them.
		/// </summary>
		public float HealthBaseMultiplier { get { return healthBaseMultiplier; } }
		public BetweenFloat MeleeAttackBaseMultiplier { get { return meleeAttackBaseMultiplier; } }
		public BetweenFloat RangeAttackBaseMultiplier { get { return rangeAttackBaseMultiplier; } }
		public BetweenFloat CounterAttackBaseMultiplier { get { return counterAttackBaseMultiplier; } }
		public bool JumpAwayBeforeAttack { get { return jumpAwayBeforeAttack; } }
		public bool IdentifyEnemyOnMeleeAttack { get { return identifyEnemyOnMeleeAttack; } }
		public bool IdentifyEnemyOnAttacked { get { return identifyEnemyOnAttacked; } }
		public bool IdentifyEnemyOnRangedSightAtBeginning { get { return identifyEnemyOnRangedSightAtBeginning; } }
		public bool IdentifyEnemyOnRangedSightAtEnd { get { return identifyEnemyOnRangedSightAtEnd; } }
	}
}
