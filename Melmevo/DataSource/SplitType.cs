namespace Melmevo.DataSource
{
    /// <summary>
    /// The kind of a timing gate or graph marker. Members spelled several ways are one kind, so that every path agrees:
    /// the lap gate (Start, StartFinish, Start_Finish, Lap, GPS), the intermediate gate (Split, Sector, Normal) and the separate finish.
    /// </summary>
    public enum SplitType
    {
        Start = 0,
        StartFinish = Start,
        Start_Finish = Start,
        Lap = Start,
        GPS = Start,
        Split = 1,
        Sector = Split,
        Normal = Split,
        Finish = 2,
        Manual = 3,
        Fastest = 4,
        FastestManual = 5,
        Slowest = 6,
        SlowestManual = 7,
    }
}
