namespace REDLib.Tutorial
{
    /// <summary>
    /// 0: neither started nor finished.
    /// </summary>
    public enum TutorialState : byte
    {
        TUTORIAL = 1,
        FINISHED = 2,
    }
}
