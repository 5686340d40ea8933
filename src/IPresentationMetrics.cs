/*
 * Exposes four read-only Measure values for presentation idle, process and frame time and for
 * component allocations.
 */
using Carbon.Core.Metrics;

namespace Carbon.Presentation
{
    public interface IPresentationMetrics
    {
        Measure PresentationIdleMS          { get; }
        Measure PresentationProcessMS       { get; }
        Measure PresentationFrameMS         { get; }
        Measure PresComponentAllocations    { get; }
    }
}
