/*
 * Shows a token's melee reach and lets a target be chosen within it. Awake scales the reach
 * circle, and Update shows the circle and the target renderer according to the token's flags.
 * StartAttackCirclePhase keeps the renderer's targets in sync with enemy tokens in reach every
 * frame. This lasts until a target is chosen or targets are set explicitly. A choice from the
 * renderer narrows the targets to that token and raises EventMeleeAttackTargetChosen.
 * ShowAttackAnimation tweens an object from attacker to target and then calls back.
 */
using System;
using System.Linq;
using Assets.Scripts.Game.Duel.Other;
using Assets.Scripts.Game.Duel.UI;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using DG.Tweening;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Player {

	public class DTokenMeleeAttackControl : MonoBehaviourBase {

		#region Serialized Fields

		[SerializeField]
		private float meleeAttackRange = 2f;

		[SerializeField]
		private Transform meleeAttackCircle;

		[SerializeField]
		private DMultiTargetRendererPlayerToken meleeAttackTargetRenderer;

		[SerializeField]
		private float attackAnimationTime = 1f;

		[SerializeField]
		private Ease attackAnimationEase = Ease.InCubic;

		[SerializeField]
		private float attackAnimationOffset = 1f;

		[SerializeField]
		private Transform attackAnimationObject;

		#endregion

		#region Prefabs

		#endregion

		#region Variables

		private DPlayerToken token;

		/// <summary>
		/// True from StartAttackCirclePhase until SetMeleeAttackRendererTargets. While true, Update
		/// recomputes targets on each frame the target renderer is shown.
		/// </summary>
		private bool updateMeleeAttackTargets;

		#endregion

		#region Computed Variables

		public float MeleeAttackRange { get { return meleeAttackRange; } }

		#endregion

		#region Initialization

		private void Awake() {
			token = GetComponent<DPlayerToken>();

			// The scale is twice the range on x and y; a range of 2 gives 4.
			meleeAttackCircle.SetLocalScale(x: meleeAttackRange * 2f, y: meleeAttackRange * 2f);

			attackAnimationObject.gameObject.SetActive(false);
		}

		/// <summary>
		/// Subscribed in OnEnable and removed in OnDisable, so a disabled control ignores choices.
		/// </summary>
		private void OnEnable() {
			meleeAttackTargetRenderer.EventTargetChosen += OnMeleeAttackTargetChosen;
		}

		private void OnDisable() {
			meleeAttackTargetRenderer.EventTargetChosen -= OnMeleeAttackTargetChosen;
		}

		#endregion

		#region Runtime

		#region Battle Phase Handling

		public delegate void AttackDelegate(DPlayerToken attacker, DPlayerToken target);

		public event AttackDelegate EventMeleeAttackTargetChosen;

		public void StartAttackCirclePhase() {
			updateMeleeAttackTargets = true;
			AddOrRemoveAttackCircleTargets();
		}

		#endregion

		#region Melee Attack Handling

		private void Update() {
			meleeAttackCircle.gameObject.SetActive(token.ShowAttackCircle);
			if (token.ShowAttackCircleTarget) {
				meleeAttackTargetRenderer.gameObject.SetActive(true);
				if (updateMeleeAttackTargets)
					AddOrRemoveAttackCircleTargets();
			} else meleeAttackTargetRenderer.gameObject.SetActive(false);
		}

		/// <summary>
		/// Reach is measured between centres, with the enemy's radius added: range 2 and enemy
		/// radius 0.5 accept up to 2.5. Tokens in reach are added once, tokens out of reach are
		/// removed, and entries are never duplicated.
		/// </summary>
		private void AddOrRemoveAttackCircleTargets() {
			foreach (var enemyToken in token.Player.OtherPlayer.Tokens) {
				var alreadyTarget = meleeAttackTargetRenderer.Targets.Any(target => target.Token == enemyToken);
				if (Vector2.Distance(transform.position, enemyToken.transform.position) <= meleeAttackRange + enemyToken.Radius) {
					if (!alreadyTarget)
						meleeAttackTargetRenderer.Targets.Add(new DTargetPlayerToken(enemyToken));
				} else if (alreadyTarget)
					meleeAttackTargetRenderer.Targets.RemoveAll(target => target.Token == enemyToken);
			}
		}

		/// <summary>
		/// Narrows the renderer to the chosen token and stops automatic updates before listeners
		/// are told.
		/// </summary>
		private void OnMeleeAttackTargetChosen(DTargetPlayerToken targetPlayerToken) {
			SetMeleeAttackRendererTargets(targetPlayerToken);
			if (EventMeleeAttackTargetChosen != null)
				EventMeleeAttackTargetChosen(token, targetPlayerToken.Token);
		}

		public bool MeleeAttackTargetRendererShowButtons {
			get { return meleeAttackTargetRenderer.ShowButtons; }
			set { meleeAttackTargetRenderer.ShowButtons = value; }
		}

		/// <summary>
		/// With no arguments, this clears all targets and still stops automatic updates.
		/// </summary>
		public void SetMeleeAttackRendererTargets(params DTargetPlayerToken[] targetPlayerToken) {
			updateMeleeAttackTargets = false;
			meleeAttackTargetRenderer.Targets.Clear();
			meleeAttackTargetRenderer.Targets.AddRange(targetPlayerToken);
			meleeAttackTargetRenderer.Refresh();
		}

		#endregion

		#region Melee Attack Animation

		public void ShowAttackAnimation(DPlayerToken target, Action attackAnimationDoneCallback) {
			// The object starts one offset from the attacker toward the target, ends one offset
			// short of the target, and is turned 90 degrees from the direction angle.
			Vector2 targetDirection = (target.transform.position - transform.position).normalized;

			attackAnimationObject.gameObject.SetActive(true);
			attackAnimationObject.transform.position = transform.position + (Vector3)targetDirection * attackAnimationOffset;
			attackAnimationObject.eulerAngles = new Vector3(0, 0, UnityHelper.GetAngleDeg(targetDirection) - 90f);
			attackAnimationObject
				.DOMove(target.transform.position - (Vector3)targetDirection * attackAnimationOffset, attackAnimationTime)
				.SetEase(attackAnimationEase)
				.OnComplete(() => {
					// Hidden once the tween completes, before the optional callback runs.
					attackAnimationObject.gameObject.SetActive(false);
					if (attackAnimationDoneCallback != null)
						attackAnimationDoneCallback();
				})
				.Play();
		}

		#endregion

		#endregion
	}
}
