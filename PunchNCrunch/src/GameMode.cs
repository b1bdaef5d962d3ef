/*
 * Declares two enums: three game modes and three skill levels.
 */
using System;

namespace PunchNCrunch
{
    public enum GameMode
    {
        Single,
        Challenge,
        Groove
    }

    public enum SkillMode
    {
        Rookie,
        Medium,
        Profi
    }
}
