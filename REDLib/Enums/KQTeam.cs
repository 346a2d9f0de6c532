namespace REDLib.Enums
{
    /// <summary>
    /// 0 leaves the players undivided.
    /// </summary>
    public enum KQTeamDivideType : byte
    {
        Team = 1,
    }

    public enum KQTeamType : byte
    {
        None = 0,
        RedTeam = 1,
        BlueTeam = 2,
    }
}
