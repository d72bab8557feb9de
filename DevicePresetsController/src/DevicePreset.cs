/*
 * Holds one preset in memory: ID, name, editability, the form factors it applies to, ten EQ band
 * gains with an on/off flag, and optional FL and FR optimization filter arrays; ToString shows
 * Name.
 */
using System;
using System.Collections.Generic;

namespace DevicePresetsController
{
    public sealed class DevicePreset
    {
        public Guid ID;

        public bool IsEditable
        { get; set; }

        public string Name;

        public List<FormFactor> SupportedFormFactors;

        public bool EQState
        { get; set; }

        public Dictionary<EQBands, float> EQGains;

        public bool UseDeviceOptimizationFilter
        { get; set; }

        public float[] DeviceOptimizationFilterFL;
        public float[] DeviceOptimizationFilterFR;

        public override string ToString()
        {
            return Name;
        }
    }
}
