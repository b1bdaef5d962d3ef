using Purple.Math;
using Purple.Actions;

using Logic = PunchNCrunch.Server.Logic;
using Command = PunchNCrunch.Server.Command;

namespace PunchNCrunch
{
    public enum ExtraType
    {
        SpecialMove,
        DoubleDamage,
        DoubleSpeed,
        Invulnerable
    }




    /// <summary>
    /// Raised with the extra that exploded.
    /// </summary>
    public delegate void ExplodeHandler(Extra extra);
}
