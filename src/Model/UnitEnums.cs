namespace AutoChess.Model
{
    public enum UnitRace
    {
        Human,
        Monster,
        Zombie,
    }

    public enum UnitRarity
    {
        Normal,
        Rare,
        Legendary,
    }

    /// <summary>
    /// Kinds of UnitParams.additionalParams; no unit uses one yet.
    /// </summary>
    public enum UnitParamType
    {
    }
}
