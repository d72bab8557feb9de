/*
 * Lists the three device kinds that presets and selections are keyed by.
 */
namespace DevicePresetsController
{
    public enum FormFactor
    {
        Headphones = 0,
        Speakers,
        InternalSpeakers
    }
}
