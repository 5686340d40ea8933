namespace Carbon.Presentation
{
    /// <summary>
    /// The cumulative unlock time of each tier, as the presentation last saw it.
    /// </summary>
    public struct TierTechMapPresComponent
    {
        public long[] UnlockTimes;
    }
}
