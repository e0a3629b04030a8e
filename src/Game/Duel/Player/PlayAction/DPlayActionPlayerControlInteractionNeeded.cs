namespace Assets.Scripts.Game.Duel.Player.PlayAction
{
}
