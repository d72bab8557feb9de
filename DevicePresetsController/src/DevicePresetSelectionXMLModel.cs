/*
 * Turns a form-factor-to-preset selection into a list of pairs that XmlSerializer can write, and
 * back again. The selection XML source builds this model from a DevicePresetSelection when saving.
 * After deserializing, it calls GetDevicePresetSelection.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DevicePresetsController
{
    [Serializable()]
    public struct FormFactorDevicePresetSelection
    {
        public FormFactor FormFactor
        { get; set; }
        public Guid DevicePresetId
        { get; set; }
    }

    public class DevicePresetSelectionXMLModel
    {
        public List<FormFactorDevicePresetSelection> Selection;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the model while
        /// deserializing.
        /// </summary>
        public DevicePresetSelectionXMLModel()
        {
        }

        /// <summary>
        /// Emits one pair per FormFactor value in enum order. The indexer throws
        /// KeyNotFoundException if a key is missing, which the DevicePresetSelection constructor
        /// prevents by seeding all three.
        /// </summary>
        public DevicePresetSelectionXMLModel(DevicePresetSelection presetSelection)
        {
            Selection = new List<FormFactorDevicePresetSelection>();

            foreach (var formFactor in Enum.GetValues(typeof(FormFactor)))
            {
                var ffSel = new FormFactorDevicePresetSelection
                {
                    FormFactor = (FormFactor)formFactor,
                    DevicePresetId = presetSelection[(FormFactor)formFactor]
                };

                Selection.Add(ffSel);
            }
        }

        /// <summary>
        /// A form factor with no saved pair gets Find's default struct, so its ID is Guid.Empty.
        /// With duplicate pairs the first one wins, and a null Selection list makes Find throw.
        /// </summary>
        public DevicePresetSelection GetDevicePresetSelection()
        {
            DevicePresetSelection devicePresetSelection = new DevicePresetSelection();

            foreach (FormFactor currentFormFactor in Enum.GetValues(typeof(FormFactor)))
            {
                // get the selection for the FormFactor currentFormFactor
                FormFactorDevicePresetSelection formFactorSelection = Selection.Find(val => val.FormFactor == currentFormFactor);

                // save the selection into the returned preset selection
                devicePresetSelection[currentFormFactor] = formFactorSelection.DevicePresetId;
            }

            return devicePresetSelection;
        }
    }
}
