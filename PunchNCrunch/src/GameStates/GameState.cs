/*
 * Declares the internal GameState enum with four values: Start, Fight, Recover and End.
 */
using System.Windows.Forms;

using Purple;
using Purple.Math;
using Purple.Input;
using Purple.Graphics;
using Purple.Graphics.Geometry;

namespace PunchNCrunch.GameStates
{
    enum GameState
    {
        Start,
        Fight,
        Recover,
        End
    }
}
