/*
 * Declares enums for the current move or resize action and for which canvas edge or corner is
 * meant.
 */
using System.Windows;

namespace SonicRadar3
{
    enum ECurrentAction
    {
        kNone,
        kResize,
        kMove,

        /// <summary>
        /// Has the value 3, one past the last real action.
        /// </summary>
        kCurrentAction_Nums
    };
    enum ECanvaBorderIndex
    {
        kBorder_Null,
        kBorder_Left,
        kBorder_Top,
        kBorder_Right,
        kBorder_Down,
        kBorder_TopLeft,
        kBorder_TopRight,
        kBorder_DownLeft,
        kBorder_DownRight,

        /// <summary>
        /// Has the value 9, which counts kBorder_Null as well.
        /// </summary>
        kBorder_Nums
    };
}
