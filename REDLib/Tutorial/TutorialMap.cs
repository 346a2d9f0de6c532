/*
 * Holds the tutorial's map index, which Program reads from StartMaps.csv.
 */
namespace REDLib.Tutorial
{
    public class TutorialMap
    {
        public string MapIndx { get; set; }
    }
}
