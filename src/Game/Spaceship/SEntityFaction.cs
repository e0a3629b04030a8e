namespace Assets.Scripts.Game.Spaceship
{
    /// <summary>
    /// The side an entity fights on.
    /// </summary>
    public enum SEntityFaction
    {
        Player,
        Enemy
    }
}
