/*
 * A boxer state for an attack move. It adds the move's power, particle filter, punch type and
 * timed attacks to the clip index that BoxState holds. The three scalar settings are marked for
 * serialization with true and the attacks array with false.
 */
using Purple.AI.FSM;
using Purple.Serialization;
using PunchNCrunch.GameStates;

namespace PunchNCrunch
{
    public class AttackState : BoxState
    {
        private float power;
        private ParticleFilter particleFilter;
        private PunchType punchType;
        private Attack[] attacks;
        
        [Serialize(true)]
        public float Power
        {
            get { return power; }
            set { power=value; }
        }

        [Serialize(true)]
        public ParticleFilter ParticleFilter
        {
            get { return particleFilter; }
            set { particleFilter=value; }
        }

        [Serialize(true)]
        public PunchType PunchType
        {
            get { return punchType; }
            set { punchType=value; }
        }

        [Serialize(false)]
        public Attack[] Attacks
        {
            get { return attacks; }
            set { attacks=value; }
        }
      
        public AttackState(string name,int clipIndex,float power,ParticleFilter particleFilter,PunchType punchType,Attack[] attacks)
            : base(name, clipIndex)
        {
            this.attacks = attacks;
            this.power = power;
            this.punchType = punchType;
            this.particleFilter = particleFilter;     
        }

        /// <summary>
        /// Private and parameterless, it leaves every field at its default. Game.OnInit registers
        /// this type with the serializer.
        /// </summary>
        private AttackState() { }
    }
}
