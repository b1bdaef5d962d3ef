/*
 * Single-bit values 1, 2, 4, 8; Hands = 1|2, Legs = 4|8, All = 15 combines every bit.
 */
namespace PunchNCrunch
{
    public enum ParticleFilter
    {
        Left = 1,
        Right = 2,
        LeftLeg = 4,
        RightLeg = 8,
        Hands = 3,
        Legs = 12,
        All = 15
    }
}
