namespace Carbon.Presentation
{
    /// <summary>
    /// Danger is currently the only view, so its zero value is also the default.
    /// </summary>
    public enum HeatMapViewType
    {
        Danger
    }
}
