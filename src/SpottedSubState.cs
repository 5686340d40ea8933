namespace Carbon.Presentation
{
    /// <summary>
    /// Sub-states only distinguish stealth detection; Normal covers units not using stealth.
    /// </summary>
    public enum SpottedSubState
    {
        Normal,
        StealthModeDetected,
        StealthModeUndetected
    }
}
