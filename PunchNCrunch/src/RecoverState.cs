/*
 * Declares three recover states and a RecoverEvent callback taking a RecoverElement and a time-up
 * flag.
 */
using Purple;
using Purple.Graphics;
using Purple.Math;

namespace PunchNCrunch
{
    public enum RecoverState
    {
        Waiting,
        Failed,
        Succeeded
    }

    public delegate void RecoverEvent(RecoverElement element, bool timeUp);

}
