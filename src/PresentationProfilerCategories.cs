/*
 * Lists presentation profiling categories, each given an explicit integer value from 0 to 13 in
 * order.
 */
namespace Carbon.Presentation
{
    public enum PresentationProfilerCategories
    {
        Animation = 0,
        Audio = 1,
        Decals = 2,
        Engine_Overhead = 3,
        FX = 4,
        HUD = 5,
        LOD = 6,
        Monobehaviour = 7,
        Physics = 8,
        Rendering = 9,
        UI = 10,
        Unit_Frame = 11,
        Unit_FX = 12,
        Serialization = 13,
    }
}
