/*
 * Shows what one player has learned about an enemy token: a class symbol, a level, damage figures
 * for melee, ranged and counter attacks, and an approximate damage-taken range. Damage events
 * append observed values or widen the taken sum and then redraw the texts. Identified replaces the
 * figures with the target's exact values once class and level are both known. Corruption tints the
 * damage texts with a set colour and can be held back until the class is identified. Dead fades
 * every child renderer, and SwapData exchanges the symbol, level and learned data between two
 * lines.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Data;
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.HelperBehaviours;
using Assets.Scripts.Helper;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.UI
{
    public class DEnemyIntelLine : MonoBehaviourBase
    {
        [SerializeField]
        private float deadEnemyAlpha = 0.4f;
        [SerializeField]
        private Color corruptionColor = Color.red;

        [SerializeField]
        private SpriteRenderer classSymbol;
        [SerializeField]
        private TextMesh levelText;
        [SerializeField]
        private TextMesh damageDealtMeleeText;
        [SerializeField]
        private TextMesh damageDealtRangeText;
        [SerializeField]
        private TextMesh damageDealtCounterText;
        [SerializeField]
        private TextMesh approximateDamageTakenText;

        /// <summary>
        /// Captured in Awake so Identified can restore the unknown-class look when the target's
        /// class comes back null.
        /// </summary>
        private Sprite defaultSprite;
        private Color defaultColor;
        /// <summary>
        /// Everything learned about the enemy lives in this one object, which lets SwapData
        /// exchange it between lines with a single reference swap.
        /// </summary>
        private Data data;

        public void Awake()
        {
            defaultSprite = classSymbol.sprite;
            defaultColor = classSymbol.color;
            data = new Data
            {
                DamageDealtMeleeList = new List<int>(),
                DamageDealtRangeList = new List<int>(),
                DamageDealtCounterList = new List<int>(),
                DamageTakenSum = new BetweenInt()
            };
            // Drawing before hiding means each damage text already reads "-" when the line is
            // first shown.
            RefreshDamage();
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
        }

        public void DamageDealtMelee(int damage)
        {
            data.DamageDealtMeleeList.Add(damage);
            RefreshDamage();
        }

        public void DamageDealtRanged(int damage)
        {
            data.DamageDealtRangeList.Add(damage);
            RefreshDamage();
        }

        public void DamageDealtCounter(int damage)
        {
            data.DamageDealtCounterList.Add(damage);
            RefreshDamage();
        }

        public void DamageTaken(BetweenInt attackDamageRange)
        {
            // Attacks whose upper bound is zero or below add nothing. Otherwise both ends are
            // summed separately, so hits of 2-4 and then 3-5 give a taken range of 5 to 9.
            if (attackDamageRange.To <= 0)
            {
                return;
            }

            data.DamageTakenSum.From += attackDamageRange.From;
            data.DamageTakenSum.To += attackDamageRange.To;
            RefreshDamage();
        }

        private void RefreshDamage()
        {
            damageDealtMeleeText.text = GetString(data.DamageDealtMeleeList);
            damageDealtRangeText.text = GetString(data.DamageDealtRangeList);
            damageDealtCounterText.text = GetString(data.DamageDealtCounterList);
            // Once dead, the taken text reads Dead instead of a range.
            approximateDamageTakenText.text = data.Dead ? "Dead" : data.DamageTakenSum.GetRangeOrSingleString();
        }

        public bool IsIdentifiedAsDifferentClass(DPlayerClass testClass)
        {
            // Returns false while no class is identified, so only a known class that does not
            // match counts as different.
            return (data.IdentifiedClass != null) && (data.IdentifiedClass != testClass);
        }

        public bool IsIdentifiedAsClass(DPlayerClass testClass)
        {
            return data.IdentifiedClass == testClass;
        }

        public bool IsClassIdentified
        {
            get { return data.IdentifiedClass != null; }
        }

        public void SwapData(DEnemyIntelLine other)
        {
            // Swap class symbol
            Sprite classSymbolSpriteSwap = other.classSymbol.sprite;
            other.classSymbol.sprite = classSymbol.sprite;
            classSymbol.sprite = classSymbolSpriteSwap;

            Color classSymbolColorSwap = other.classSymbol.color;
            other.classSymbol.color = classSymbol.color;
            classSymbol.color = classSymbolColorSwap;

            // Swap level
            string levelTextSwap = other.levelText.text;
            other.levelText.text = levelText.text;
            levelText.text = levelTextSwap;

            // Swap data
            GeneralHelper.Swap(ref data, ref other.data);
            // Both lines redraw their damage texts from the data they now hold. Text colours and
            // renderer alpha stay on each line as they were.
            RefreshDamage();
            other.RefreshDamage();
        }

        /// <summary>
        /// Formats observed values: none gives "-", one gives that value, and more give the span
        /// from smallest to largest, e.g. 4, 7 and 5 give "4-7".
        /// </summary>
        private static string GetString(List<int> values)
        {
            if (values.Count == 0)
            {
                return "-";
            }

            if (values.Count == 1)
            {
                return values[0].ToString();
            }

            return string.Format("{0}-{1}", values.Min(), values.Max());
        }

        public void Dead()
        {
            data.Dead = true;
            foreach (Renderer o in GetComponentsInChildren<Renderer>())
            {
                // Reading Renderer.material gives each renderer its own material instance, so the
                // fade affects only this line's children.
                o.material.color = UnityHelper.ChangeAlpha(o.material.color, deadEnemyAlpha);
            }

            RefreshDamage();
        }

        public void CorruptedSwapped()
        {
            SetCorruption();
        }

        public void CorruptedIfIdentified()
        {
            // Without a known class, the corruption is only remembered. A later Identified call
            // that sets a class applies it only if the level is still unknown; if class and level
            // are both known, the figures become exact and the corruption is cleared instead.
            if (IsClassIdentified)
            {
                SetCorruption();
            }
            else
            {
                data.QueuedCorruptionIfIdentified = true;
            }
        }

        public void Identified(DPlayerToken target, bool identifyClass, bool identifyLevel,
            params DPlayer[] informedPlayers)
        {
            bool classChanged = false;
            bool levelChanged = false;
            bool damageTakenChanged = false;
            bool removeClassIdentification = false;

            // The class is updated only when requested and different. A null target class resets
            // the symbol to the defaults captured in Awake.
            if (identifyClass && data.IdentifiedClass != target.PlayerClass)
            {
                classChanged = true;
                data.IdentifiedClass = target.PlayerClass;

                if (data.IdentifiedClass == null)
                {
                    removeClassIdentification = true;
                    classSymbol.sprite = defaultSprite;
                    classSymbol.color = defaultColor;
                }
                else
                {
                    classSymbol.sprite = data.IdentifiedClass.ClassSymbol;
                    classSymbol.color = data.IdentifiedClass.ClassColor;
                }
            }

            if (identifyLevel && data.IdentifiedLevel != target.Level)
            {
                levelChanged = true;
                data.IdentifiedLevel = target.Level;
                levelText.text = data.IdentifiedLevel.ToString();
            }

            // With class and level both known, the observed values are replaced by the target's
            // exact From and To, so a melee range of 3 to 6 reads "3-6".
            if (data.IdentifiedClass != null && data.IdentifiedLevel != 0)
            {
                data.DamageDealtMeleeList.Clear();
                data.DamageDealtMeleeList.Add(target.MeleeAttackValue.From);
                data.DamageDealtMeleeList.Add(target.MeleeAttackValue.To);
                data.DamageDealtRangeList.Clear();
                data.DamageDealtRangeList.Add(target.RangeAttackValue.From);
                data.DamageDealtRangeList.Add(target.RangeAttackValue.To);
                data.DamageDealtCounterList.Clear();
                data.DamageDealtCounterList.Add(target.CounterAttackValue.From);
                data.DamageDealtCounterList.Add(target.CounterAttackValue.To);

                ClearCorruption();
            }
            else if (data.QueuedCorruptionIfIdentified && IsClassIdentified)
            {
                data.QueuedCorruptionIfIdentified = false;
                SetCorruption();
            }

            // Damage taken becomes exact only when this call identified both class and level. The
            // sum is then set to the target's single DamageTaken value, so 7 gives a range of 7 to
            // 7.
            if (identifyClass && identifyLevel)
            {
                // Identified both level and class
                if ((data.DamageTakenSum.From != target.DamageTaken) ||
                    (data.DamageTakenSum.To != target.DamageTaken))
                {
                    damageTakenChanged = true;
                    data.DamageTakenSum.From = target.DamageTaken;
                    data.DamageTakenSum.To = target.DamageTaken;
                }
            }

            RefreshDamage();
        }

        private void SetCorruption()
        {
            // Only texts with at least one value are tinted, while the damage-taken text is tinted
            // regardless.
            if (data.DamageDealtMeleeList.Count > 0)
            {
                damageDealtMeleeText.color = corruptionColor;
            }

            if (data.DamageDealtRangeList.Count > 0)
            {
                damageDealtRangeText.color = corruptionColor;
            }

            if (data.DamageDealtCounterList.Count > 0)
            {
                damageDealtCounterText.color = corruptionColor;
            }

            approximateDamageTakenText.color = corruptionColor;
        }

        private void ClearCorruption()
        {
            // Resets all four texts to white, not to whatever colour they had in the scene.
            damageDealtMeleeText.color = Color.white;
            damageDealtRangeText.color = Color.white;
            damageDealtCounterText.color = Color.white;
            approximateDamageTakenText.color = Color.white;
        }

        /// <summary>
        /// Kept as its own class so SwapData can swap it whole. DamageTakenSum holds separately
        /// summed lower and upper bounds.
        /// </summary>
        private class Data
        {
            public List<int> DamageDealtMeleeList { get; set; }
            public List<int> DamageDealtRangeList { get; set; }
            public List<int> DamageDealtCounterList { get; set; }
            public BetweenInt DamageTakenSum { get; set; }

            public bool IsDamageDataFilled
            {
                get
                {
                    return (DamageDealtMeleeList.Count > 0) ||
                           (DamageDealtRangeList.Count > 0) ||
                           (DamageDealtCounterList.Count > 0) ||
                           (DamageTakenSum.From > 0);
                }
            }

            public DPlayerClass IdentifiedClass { get; set; }
            /// <summary>
            /// Zero means the level is not identified yet, which the exact-figures check in
            /// Identified relies on.
            /// </summary>
            public int IdentifiedLevel { get; set; }
            public bool Dead { get; set; }

            public bool QueuedCorruptionIfIdentified { get; set; }
        }
    }
}
