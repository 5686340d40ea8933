/*
 * Keeps one running stat value and one dirty flag per player slot in presentation, and turns dirty
 * slots into PerPlayerStatSample entries. The slot lists grow when SlotCommandersInitializedEvent
 * arrives, with one zero entry per initialized commander, so values can only change after that
 * event. Subclasses call AddToCount, AddToScore or SetCount. Each of these goes through
 * TryModifyPerPlayerValue, which filters the subject, maps the presentation commander to its
 * simulation entity, finds its slot and updates that slot. OnProduceSamples then drains the dirty
 * slots into the base class buffer.
 */
using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Entities;
using Carbon.Core.Events;
using Carbon.Core.Numerics.Q64;
using Carbon.Core.Services;
using Carbon.Simulation;

namespace Carbon.Presentation
{
    public abstract class PresPerPlayerStatUpdaterBase<TStatAttributes> : StatUpdaterBase<TStatAttributes, PerPlayerStatSample>,
                                                                          IUse<IAsynchronousEventSystem>,
                                                                          IUse<RequirementValidator<Pres>>,
                                                                          IUse<PlayerSlotManager>,
                                                                          IUse<EntityMap<Sim, Pres>>
                                                                          where TStatAttributes : StatAttributesBase
    {
        /// <summary>
        /// Each bound service is null until its Bind runs and again after Unbind;
        /// TryModifyPerPlayerValue needs the map and the slot manager, and SubjectPassesFilter
        /// needs the validator.
        /// </summary>
        protected RequirementValidator<Pres> mRequirementValidator;
        protected PlayerSlotManager          mPlayerSlotManager;
        private   EntityMap<Sim, Pres>       mEntityMap;

        void IUse<IAsynchronousEventSystem>.Bind(IAsynchronousEventSystem service)
        {
            // The handler is added here and removed in Unbind, so slot setup follows the event
            // system binding; subclasses add their own handlers in OnBindEventSystem.
            service.AddHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
            OnBindEventSystem(service);
        }
        void IUse<IAsynchronousEventSystem>.Unbind(IAsynchronousEventSystem service)
        {
            service.RemoveHandler<SlotCommandersInitializedEvent>(OnSlotCommandersInitializedEvent);
            OnUnbindEventSystem(service);
        }

        void IUse<RequirementValidator<Pres>>.Bind(RequirementValidator<Pres> service)
        {
            mRequirementValidator = service;
        }
        void IUse<RequirementValidator<Pres>>.Unbind(RequirementValidator<Pres> service)
        {
            mRequirementValidator = null;
        }

        void IUse<PlayerSlotManager>.Bind(PlayerSlotManager service)
        {
            mPlayerSlotManager = service;
        }
        void IUse<PlayerSlotManager>.Unbind(PlayerSlotManager service)
        {
            mPlayerSlotManager = null;
        }

        void IUse<EntityMap<Sim, Pres>>.Bind(EntityMap<Sim, Pres> service)
        {
            mEntityMap = service;
        }
        void IUse<EntityMap<Sim, Pres>>.Unbind(EntityMap<Sim, Pres> service)
        {
            mEntityMap = null;
        }

        /// <summary>
        /// These are parallel lists indexed by player slot: entry i of each belongs to the same
        /// slot, and both are appended together in OnSlotCommandersInitializedEvent.
        /// </summary>
        protected readonly Collection<Real> mPerPlayerValues = new Collection<Real>(6);
        protected readonly Collection<bool> mPerPlayerDirtyStatuses = new Collection<bool>(6);
        protected PresPerPlayerStatUpdaterBase(TStatAttributes attributes) : base(attributes)
        {
        }
        protected virtual void OnBindEventSystem(IEventSystem service) { }
        protected virtual void OnUnbindEventSystem(IEventSystem service) { }

        public override Real GetValue()
        {
            // Sums every slot, e.g. slot values 2, 3 and 0 give 5; with no slots yet the result is
            // zero.
            if (mPerPlayerValues.Count > 0)
            {
                Real sum = Real.Zero;
                foreach (Real value in mPerPlayerValues)
                {
                    sum += value;
                }
                return sum;
            }
            return Real.Zero;
        }
        public override bool IsDirty()
        {
            foreach (bool perPlayerDirty in mPerPlayerDirtyStatuses)
            {
                if (perPlayerDirty)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Indexes directly, so playerSlotIndex must be below the number of slots added by
        /// OnSlotCommandersInitializedEvent.
        /// </summary>
        public sealed override Real GetValueForPlayer(int playerSlotIndex)
        {
            return mPerPlayerValues[playerSlotIndex];
        }

        protected bool SubjectPassesFilter(Entity<Pres> subject, Entity<Pres> commander, RequirementBase filter)
        {
            // A null filter accepts every subject; otherwise the check runs with prerequisite and
            // negativeOnly both set.
            if (filter == null)
            {
                return true;
            }
            RequirementContext<Pres> context = new RequirementContext<Pres>(subject, commander);
            return RequirementHelper<Pres>.CheckRequirements(mRequirementValidator, context, filter, prerequisite: true, negativeOnly: true);
        }

        protected sealed override void OnProduceSamples()
        {
            for (int i = 0; i < mPerPlayerDirtyStatuses.Count; i++)
            {
                if (mPerPlayerDirtyStatuses[i])
                {
                    PerPlayerStatSample sample = new PerPlayerStatSample(i, mPerPlayerValues[i]);
                    // The dirty flag is cleared only when the buffer accepts the sample, so a
                    // refused slot is sent again on the next call, with its newest value.
                    if (mBuffer.Enqueue(sample))
                    {
                        mPerPlayerDirtyStatuses[i] = false;
                    }
                }
            }
        }

        protected virtual void AddToCount(Entity<Pres> subject, Entity<Pres> commander, RequirementBase filter, Real count)
        {
            TryModifyPerPlayerValue(subject, commander, filter, count, StatModificationOperation.Add);
        }
        protected virtual void AddToScore(Entity<Pres> subject, Entity<Pres> commander, RequirementBase filter, WeightedEntityBlueprintMap weightMap)
        {
            // The weight comes from the subject's blueprint: a blueprint listed with weight 5 adds
            // 5, and one not in the map adds 1.
            EntityBlueprint blueprint = subject.GetSafeBlueprint();
            Real weight = Real.One;
            if (weightMap.TryGetValue(blueprint, out var weightEntry))
            {
                weight = weightEntry.Weight;
            }
            TryModifyPerPlayerValue(subject, commander, filter, weight, StatModificationOperation.Add);
        }
        protected virtual void SetCount(Entity<Pres> subject, Entity<Pres> commander, RequirementBase filter, Real count)
        {
            TryModifyPerPlayerValue(subject, commander, filter, count, StatModificationOperation.Set);
        }
        private void TryModifyPerPlayerValue(Entity<Pres> subject, Entity<Pres> commander, RequirementBase filter, Real value, StatModificationOperation operation)
        {
            // A change with no commander (Entity<Pres>.None), or with a subject that fails the
            // filter, is dropped without error.
            if (commander != Entity<Pres>.None)
            {
                if (!SubjectPassesFilter(subject, commander, filter))
                {
                    return;
                }
                Entity<Sim> simCommander = mEntityMap[commander];
                // A commander that controls no player slot gives -1, and the change is then
                // ignored.
                int slot = mPlayerSlotManager.GetPlayerSlotByControlEntity(simCommander);
                if (slot != -1)
                {
                    if (mAttributes.RoundValue)
                    {
                        // Only the incoming value is rounded, e.g. adding 2.6 adds 3; the stored
                        // total is not rounded here.
                        value = Math.Round(value);
                    }
                    // The slot is marked dirty even when the new value equals the old one, so a
                    // Set with an unchanged value still produces a sample.
                    mPerPlayerDirtyStatuses[slot] = true;
                    switch (operation)
                    {
                        case StatModificationOperation.Add:
                            mPerPlayerValues[slot] += value;
                            break;
                        case StatModificationOperation.Set:
                            mPerPlayerValues[slot] = value;
                            break;
                    }
                }
            }
        }

        private void OnSlotCommandersInitializedEvent(SlotCommandersInitializedEvent ev)
        {
            // Appends one zero value and one cleared flag per initialized commander, so slot i
            // matches index i in both lists.
            for (int i = 0; i < ev.SlotInitializedCommanders.Count; i++)
            {
                mPerPlayerValues.Add(Real.Zero);
                mPerPlayerDirtyStatuses.Add(false);
            }
        }
    }
}
