namespace Assets.Scripts.Game.FingerFlicking
{
    /// <summary>
    /// Whether a token counts for its player; tokens count until told otherwise.
    /// </summary>
    public enum FTokenStatus
    {
        Active,
        Disabled,
        Penalized
    }
}
