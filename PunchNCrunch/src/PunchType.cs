/*
 * Lists four punch types, Light, Medium, Heavy and Special, numbered 0 to 3.
 */
using Purple;
using Purple.Math;
using Purple.Graphics.Geometry;

namespace PunchNCrunch
{
    public enum PunchType { 
        Light,
        Medium,
        Heavy,
        Special
    }
}
