/*
 * Maps each form factor to a selected preset ID. All three keys start at Guid.Empty, so indexing
 * by any FormFactor finds a key.
 */
using System.Collections.Generic;

namespace DevicePresetsController
{
    public class DevicePresetSelection : Dictionary<FormFactor, System.Guid>
    {
        public DevicePresetSelection()
        {
            this[FormFactor.Headphones] = System.Guid.Empty;
            this[FormFactor.Speakers] = System.Guid.Empty;
            this[FormFactor.InternalSpeakers] = System.Guid.Empty;
        }
    }
}
