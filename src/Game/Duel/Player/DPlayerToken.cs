/*
 * Represents one marker-tracked duel token: its stats, info display and the intel the opponent
 * keeps on it. Awake caches sibling components and creates the three attack ranges.
 * Initialize(player) must run next, because it derives the index, codename, colour and enemy intel
 * line from the player. Setting Level or PlayerClass recomputes attack ranges and health through
 * RefreshBaseData, which does nothing until a class is assigned. Damage, death and identification
 * update both the info display and the opponent's intel line. SwitchClasses swaps stats between
 * two tokens and links them, so a later identification can corrupt or swap that intel.
 */
using Assets.Scripts.Data;
using Assets.Scripts.Game.Duel.UI;
using Assets.Scripts.Helper;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Input;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.Player {
	public class DPlayerToken : MonoBehaviourBase {

		#region Serialized Fields

		[SerializeField]
		private TextMesh[] tokenIdTexts;

		[SerializeField]
		private Renderer[] coloredRenderers;

		[SerializeField]
		private ParticleSystem deathParticleSystemPrefab;

		[SerializeField]
		private ParticleSystem turnStartingParticleSystem;

		#endregion

		#region Prefabs

		#endregion

		#region Variables

		private DGameManager gameManager;

		private int level;

		private DPlayerClass _playerClass;

		private CircleCollider2D circleCollider;

		private string codename;

		[SerializeField]
		private bool minimalAttackValueIsOne = true;

		/// <summary>
		/// The opponent's intel line for this token's index, activated in Initialize;
		/// identification, damage and death reports go through it.
		/// </summary>
		private DEnemyIntelLine enemyIntel;

		/// <summary>
		/// Set on both tokens by SwitchClasses; while it is null,
		/// CheckForCorruptionBeforeIndentification returns at once.
		/// </summary>
		private DPlayerToken SwappedToken { get; set; }

		public int LocalMarkerIndex { get; private set; }

		public Color TokenColor { get; private set; }

		public MarkerObject MarkerObject { get; private set; }

		public DPlayer Player { get; private set; }

		public DTokenMeleeAttackControl MeleeAttackControl { get; private set; }

		public DTokenRangedAttackControl RangedAttackControl { get; private set; }

		public DPlayerTokenInfoDisplay InfoDisplay { get; private set; }

		public BetweenInt MeleeAttackValue { get; private set; }

		public BetweenInt RangeAttackValue { get; private set; }

		public BetweenInt CounterAttackValue { get; private set; }

		public int HealthValue { get; private set; }

		public int MaxHealthValue { get; private set; }

		#endregion

		#region Computed Variables

		/// <summary>
		/// Example: MaxHealthValue 12 and HealthValue 7 give 5.
		/// </summary>
		public int DamageTaken { get { return MaxHealthValue - HealthValue; } }

		public bool HasCounterAttack { get { return CounterAttackValue.To > 0; } }

		#endregion

		#region Initialization

		/// <summary>
		/// The three ranges are created here, before Initialize, so that RefreshBaseData can write
		/// their bounds as soon as Level or PlayerClass is set.
		/// </summary>
		private void Awake() {
			gameManager = DGameManager.Instance;

			InfoDisplay = GetComponentInChildren<DPlayerTokenInfoDisplay>();
			MarkerObject = GetComponent<MarkerObject>();
			circleCollider = GetComponent<CircleCollider2D>();
			MeleeAttackControl = GetComponent<DTokenMeleeAttackControl>();
			RangedAttackControl = GetComponent<DTokenRangedAttackControl>();

			MeleeAttackValue = new BetweenInt();
			RangeAttackValue = new BetweenInt();
			CounterAttackValue = new BetweenInt();
		}

		public void Initialize(DPlayer player) {
			Player = player;

			// The local index picks the codename, the colour in Player.TokenColors and the
			// opponent's intel line; index 0 gives the codename "#1".
			LocalMarkerIndex = Player.LocalMarkerIndex(MarkerObject.CurrentMarkerId);

			codename = "#" + (LocalMarkerIndex + 1);

			foreach (var text in tokenIdTexts)
				text.text = codename;

			enemyIntel = Player.OtherPlayer.ControlCenter.GetEnemyIntelLine(LocalMarkerIndex);
			enemyIntel.gameObject.SetActive(true);

			TokenColor = Player.TokenColors[LocalMarkerIndex];
			foreach (var renderer in coloredRenderers)
				renderer.material.color = TokenColor;

			// The turn-start particle system is optional and takes the player's primary colour.
			if (turnStartingParticleSystem != null)
				turnStartingParticleSystem.startColor = player.PrimaryColor;
		}

		#endregion

		#region Runtime

		#region Recognition Visibility

		/// <summary>
		/// Latches: it is recomputed only while false, so once every player has all tokens prepared
		/// and recognized at the same time, it stays true.
		/// </summary>
		private bool preparationPhaseAcceptedForAllPlayers;

		/// <summary>
		/// Info is shown only while the marker is recognized, and only when hiding-while-moving is
		/// off, the marker is still, or it is not movable. During Preparation it also waits for the
		/// latch below.
		/// </summary>
		private void LateUpdate() {
			var showInfo = !gameManager.HideTokenInfoWhenMoving || !MarkerObject.IsMoving || !MarkerObject.Movable;
			showInfo = showInfo && MarkerObject.CurrentlyRecognized;

			if (gameManager.CurrentPhase == DGameManager.Phase.Preparation) {
				if (!preparationPhaseAcceptedForAllPlayers)
					preparationPhaseAcceptedForAllPlayers = gameManager.Players.All(player => player.AllTokensPrepared && player.AllTokensCurrentlyRecognized);
				showInfo = showInfo && preparationPhaseAcceptedForAllPlayers;
			}

			InfoDisplay.gameObject.SetActive(showInfo);
		}

		#endregion

		#region Level and Class

		public int Level {
			get { return level; }
			set {
				// An equal value returns early. Any real change runs RefreshBaseData, which also
				// resets health to full.
				if (level == value)
					return;
				level = value;

				RefreshBaseData();
			}
		}

		public DPlayerClass PlayerClass {
			get { return _playerClass; }
			set {
				if (_playerClass == value)
					return;

				_playerClass = value;
				// The class object is reparented under the token with zero local offset and
				// rotation.
				_playerClass.transform.parent = transform;
				_playerClass.transform.localPosition = Vector3.zero;
				_playerClass.transform.localRotation = Quaternion.identity;

				InfoDisplay.RefreshClass(_playerClass);

				RefreshBaseData();
			}
		}

		#endregion

		#region Resources

		public bool Moveable {
			get { return MarkerObject.Movable; }
			set { MarkerObject.Movable = value; }
		}

		public bool Selected { get; set; }

		public bool ShowAttackCircle { get; set; }

		public bool ShowAttackCircleTarget { get; set; }

		public float DistanceFromMarkerPosition { get { return Vector2.Distance(transform.position, MarkerObject.MarkerPosition); } }

		private void RefreshBaseData() {
			if (PlayerClass == null)
				return;

			// Example: Level 2 with a melee multiplier of 0.2..1.6 gives 0.4 and 3.2, rounded to 0
			// and 3; minimalAttackValueIsOne then lifts the lower bound to 1.
			MeleeAttackValue.From = Mathf.RoundToInt(Level * PlayerClass.MeleeAttackBaseMultiplier.From);
			MeleeAttackValue.To = Mathf.RoundToInt(Level * PlayerClass.MeleeAttackBaseMultiplier.To);

			RangeAttackValue.From = Mathf.RoundToInt(Level * PlayerClass.RangeAttackBaseMultiplier.From);
			RangeAttackValue.To = Mathf.RoundToInt(Level * PlayerClass.RangeAttackBaseMultiplier.To);

			CounterAttackValue.From = Mathf.RoundToInt(Level * PlayerClass.CounterAttackBaseMultiplier.From);
			CounterAttackValue.To = Mathf.RoundToInt(Level * PlayerClass.CounterAttackBaseMultiplier.To);

			if (minimalAttackValueIsOne) {
				if (MeleeAttackValue.To > 0)
					MeleeAttackValue.From = Mathf.Max(1, MeleeAttackValue.From);
				if (RangeAttackValue.To > 0)
					RangeAttackValue.From = Mathf.Max(1, RangeAttackValue.From);
				if (CounterAttackValue.To > 0)
					CounterAttackValue.From = Mathf.Max(1, CounterAttackValue.From);
			}

			// Health is set to its maximum here, so any earlier damage taken is cleared;
			// SwitchClasses depends on this order.
			HealthValue = Mathf.RoundToInt(Level * PlayerClass.HealthBaseMultiplier);
			MaxHealthValue = HealthValue;

			InfoDisplay.RefreshStatus();
		}

		public float Radius { get { return circleCollider.radius; } }

		public void TakeDamage(int damage, DPlayerToken attacker) {
			// Clamping at 0 keeps Dead (HealthValue == 0) reachable. Damage 5 on health 3 leaves
			// 0, not -2.
			HealthValue = Mathf.Max(HealthValue - damage, 0);

			InfoDisplay.RefreshStatus();
			InfoDisplay.ShowEventFlash(DPlayerTokenInfoDisplay.EventFlashType.Damaged, "{0} damage!", damage);

			// Needs PlayerClass to be set. With IdentifyEnemyOnAttacked, the attacker is
			// identified to this token's owner through its own intel line.
			if (PlayerClass.IdentifyEnemyOnAttacked)
				attacker.IntelIdentifiedByEnemySpy();
		}

		public void ShowEventFlash(DPlayerTokenInfoDisplay.EventFlashType type, string text, params object[] args) {
			InfoDisplay.ShowEventFlash(type, text, args);
		}

		#endregion

		#region Identification

		public string GetPublicName(DPlayer inquirer) {
			// The owner sees the class name; any other inquirer sees only the codename.
			return inquirer == Player ? PlayerClass.ClassName : codename;
		}

		public void IdentifiedBySelf() {
			// The corruption check runs first so that swapped intel is reconciled before this
			// identification is recorded.
			CheckForCorruptionBeforeIndentification();
			enemyIntel.Identified(this, true, false, Player, Player.OtherPlayer);
		}

		public void IntelIdentifiedByEnemySpy() {
			CheckForCorruptionBeforeIndentification();
			enemyIntel.Identified(this, true, true, Player.OtherPlayer);

			Player.OtherPlayer.ControlCenter.LogIdentifiedBySpy(this);
		}

		/// <summary>
		/// Three cases after a class switch. If this token's intel names a different class and both
		/// linked intels had a class identified, their data is swapped and both are marked swapped.
		/// If only one or neither was identified, both are marked corrupted. Otherwise, if the
		/// partner's intel names this token's current class, the data is swapped. SwappedToken is
		/// not cleared here.
		/// </summary>
		private void CheckForCorruptionBeforeIndentification() {
			if (SwappedToken == null)
				return;

			if (enemyIntel.IsIdentifiedAsDifferentClass(PlayerClass)) {
				if (enemyIntel.IsClassIdentified && SwappedToken.enemyIntel.IsClassIdentified) {
					enemyIntel.SwapData(SwappedToken.enemyIntel);
					enemyIntel.CorruptedSwapped();
					SwappedToken.enemyIntel.CorruptedSwapped();

					Player.OtherPlayer.ControlCenter.LogEnemyNinjaSwitchBothPartiesRecognizedAndSwapped(this, SwappedToken);
				} else {
					enemyIntel.CorruptedIfIdentified();
					SwappedToken.enemyIntel.CorruptedIfIdentified();

					Player.OtherPlayer.ControlCenter.LogEnemyNinjaSwitchClassChanged(this, SwappedToken.PlayerClass);
				}
			} else if (SwappedToken.enemyIntel.IsIdentifiedAsClass(PlayerClass)) {
				enemyIntel.SwapData(SwappedToken.enemyIntel);
				enemyIntel.CorruptedSwapped();
				SwappedToken.enemyIntel.CorruptedSwapped();

				Player.OtherPlayer.ControlCenter.LogEnemyNinjaSwitchRecognizedElsewhere(this, SwappedToken);
			}
		}

		public void IntelDamageDealtMelee(int damage) { enemyIntel.DamageDealtMelee(damage); }

		public void IntelDamageDealtRanged(int damage) { enemyIntel.DamageDealtRanged(damage); }

		public void IntelDamageDealtCounter(int damage) { enemyIntel.DamageDealtCounter(damage); }

		public void IntelDamageTaken(BetweenInt attackDamageRange) { enemyIntel.DamageTaken(attackDamageRange); }

		#endregion

		#region Turn Update

		public void Die() {
			enemyIntel.Dead();

			// remove marker and also permanently block the deceased marker from being recognized again!
			MarkerObject.RemoveAndBlockMarkerId();

			UnityHelper.SpawnParticleSystem(deathParticleSystemPrefab, transform.position);
		}

		public bool HasRangedAttack { get { return RangeAttackValue.To > 0; } }

		public bool Dead { get { return HealthValue == 0; } }

		public void TurnStarting() {
			UnityHelper.PlayParticleSystem(turnStartingParticleSystem);
		}

		#endregion

		#region Ninja Class Switch

		/// <summary>
		/// Level and PlayerClass are assigned before health because their setters reset health to
		/// full. Example: A has health 4 of 10 and B has 15 of 15; afterwards A has B's stats at 15
		/// of 15 and B has 4 of 10.
		/// </summary>
		public void SwitchClasses(DPlayerToken other) {
			var tempLevel = other.Level;
			var tempPlayerClass = other.PlayerClass;
			var tempHealth = other.HealthValue;

			other.Level = Level;
			other.PlayerClass = PlayerClass;
			other.HealthValue = HealthValue;

			Level = tempLevel;
			PlayerClass = tempPlayerClass;
			HealthValue = tempHealth;

			// Refreshed again because RefreshBaseData displayed the full-health value before the
			// health swap.
			InfoDisplay.RefreshStatus();
			other.InfoDisplay.RefreshStatus();

			SwappedToken = other;
			other.SwappedToken = this;
		}

		#endregion

		#endregion
	}
}
