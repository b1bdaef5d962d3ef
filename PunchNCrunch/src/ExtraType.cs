/*
 * Lists four ExtraType values and declares ExplodeHandler, a callback taking an Extra.
 */
namespace PunchNCrunch
{
    public enum ExtraType
    {
        SpecialMove,
        DoubleDamage,
        DoubleSpeed,
        Invulnerable
    }




    public delegate void ExplodeHandler(Extra extra);
}
