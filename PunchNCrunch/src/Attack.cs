/*
 * A serializable attack entry: when it lands, how much damage it does, which hit animation and
 * joint it uses, and whether it can be defended. Built attacks start as defendable.
 */
using Purple.Serialization;

namespace PunchNCrunch
{
    public struct Attack
    {
        [Serialize(true)]
        public float Time;

        [Serialize(true)]
        public float Damage;
        
        [Serialize(true)]
        public string HitAnimation;

        [Serialize(true)]
        public bool CanBeDefended;

        [Serialize(true)]
        public int Joint;

        public int Score
        {
            // Truncates toward zero, so damage 0.25 scores 75.
            get { return (int)((Damage * 300f)); }
        }

        public Attack(float time, float damage, string hitAnimation, int joint)
        {
            Time = time;
            Damage = damage;
            HitAnimation = hitAnimation;
            CanBeDefended = true;
            Joint = joint;
        }
    }
}
