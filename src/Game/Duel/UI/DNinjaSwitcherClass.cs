/*
 * Class icon for one player class under a player. Awake paints the sprite and colour from that
 * class, and Token finds the player's first token of the same class type. When the icon is enabled
 * during the Play phase, it hides itself if no such token is left.
 */
using System.Linq;
using Assets.Scripts.Game.Duel.Player;
using Assets.Scripts.HelperBehaviours;
using UnityEngine;

namespace Assets.Scripts.Game.Duel.UI
{
    public class DNinjaSwitcherClass : MonoBehaviourBase
    {
        [SerializeField]
        private DPlayerClass playerClass;

        private DGameManager gameManager;
        private DPlayer player;

        public DPlayerClass PlayerClass
        {
            get { return playerClass; }
        }

        private void Awake()
        {
            gameManager = DGameManager.Instance;
            player = GetComponentInParent<DPlayer>();

            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            spriteRenderer.sprite = playerClass.ClassSymbol;
            spriteRenderer.color = playerClass.ClassColor;
        }

        private void OnEnable()
        {
            if (gameManager.CurrentPhase == DGameManager.Phase.Play)
            {
                gameObject.SetActive(Token != null);
            }
        }

        public DPlayerToken Token
        {
            get
            {
                return player.Tokens.FirstOrDefault(token => token.PlayerClass.ClassType == playerClass.ClassType);
            }
        }
    }
}
