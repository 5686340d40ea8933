namespace Carbon.Presentation
{
    /// <summary>
    /// Danger keeps the zero value, so it is also the default; every type but Danger and
    /// HeatMapGenericEvent implies the event type its map is bound to.
    /// </summary>
    public enum HeatMapViewType
    {
        Danger,
        HeatMapGenericEvent,
        HeatMapEscortContainer,
        HeatMapEscortWaypoint,
        HeatMapObjectiveContainer,
        HeatMapObjectiveDetection,
        HeatMapObjectiveHP,
        HeatMapObjectiveWaypoint,
        HeatMapPlayerDetection,
        HeatMapPlayerKill
    }
}
