/*
 * Names three HUD kinds, numbered 0 to 2 in declaration order.
 */
namespace SonicRadar3
{
    public enum HUDType
    {
        Enhancer,
        Radar,
        Pointer3D
    }
}
