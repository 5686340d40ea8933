using Carbon.Attributes;
using Carbon.Core;
using Carbon.Presentation.Data;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Carbon.Presentation
{
    /// <summary>
    /// Rejects layout collections in which two or more layouts share a lifetime stage.
    /// </summary>
    public sealed class AbilityLayoutCollectionAttributesValidator : AttributeValidatorBase<AbilityLayoutCollectionAttributes>
    {
        private const string kLifetimeStageErrorMessage = "This asset has 2 or more of the layouts using the {0} lifetime stage! Create just a single collection per lifetime stage";
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ValidationResult Validate(IAttributeDatabase attributeDb, AbilityLayoutCollectionAttributes obj)
        {
            ValidationLogEntry[] logEntries = null;

            // If a single collection has two layouts that use the same lifetime stage, no bueno
            // Ex: PlacementMode and Preroll use the same LifetimeStage (0)
            // A single collection could have *either* the placement collection *or* a preroll collection, both can't be in the collection
            var allLayouts = obj.ButtonLayoutCollection;
            // Grouping by stage makes each duplicated stage its own group.
            var groupings = allLayouts.GroupBy(row => row.LifetimeStage);
            foreach (var grouping in groupings)
            {
                // Stages used once are fine; only groups of two or more produce an error.
                if (grouping.Count() <= 1) continue;

                var sb = new System.Text.StringBuilder();
                sb.AppendFormat(kLifetimeStageErrorMessage, grouping.Key);
                var error = new ValidationLogEntry(sb.ToString());

                // The result stays null when nothing is duplicated, and the array is created only
                // once the first error appears.
                logEntries ??= new ValidationLogEntry[1];

                // Every duplicate writes into slot 0, so with several duplicated stages only the
                // last one found is reported.
                logEntries[0] = error;
            }

            return new ValidationResult(logEntries);
        }
    }
}
