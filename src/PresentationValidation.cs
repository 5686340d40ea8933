/*
 * Registers the presentation validators with a ValidationService in one call: one validator for
 * ability layout collections and one for heat-map view attributes.
 */
using Carbon.Attributes;
using Carbon.Core;
using Carbon.Simulation;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation
{
    public static class PresentationValidation
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterValidators(ValidationService service)
        {
            service.Register(new AbilityLayoutCollectionAttributesValidator());
            service.Register(new HeatMapViewAttributesValidator());
        }
    }
}
