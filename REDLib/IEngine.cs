namespace REDLib
{
    public interface IEngine
    {
        /// <summary>
        /// One pass of the engine; now is REDLib.Platform.Time.Milliseconds().
        /// </summary>
        void Main(long now);
    }
}
