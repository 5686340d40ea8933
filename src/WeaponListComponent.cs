using System.Collections.Generic;

namespace Carbon.Presentation
{
    /// <summary>
    /// The weapons of a presentation entity; HostViewProcessor turns their auto fire on while the
    /// entity occupies a host.
    /// </summary>
    public sealed class WeaponListComponent
    {
        public sealed class WeaponComponent
        {
            public bool AutoFire;
        }

        public readonly List<WeaponComponent> WeaponComponents = new List<WeaponComponent>();
    }
}
