/*
 * A named state-machine state that carries an animation clip index and a matrix time, which starts
 * at 2 unless set. AttackState builds on it.
 */
using Purple.AI.FSM;
using PunchNCrunch.GameStates;

namespace PunchNCrunch
{
    public class BoxState : State
    {
        private int clipIndex;
        private float matrixTime = 2f;

        public int ClipIndex
        {
            get { return clipIndex; }
            set { clipIndex = value; }
        }

        public float MatrixTime
        {
            get { return matrixTime; }
            set { matrixTime = value; }
        }

        public BoxState(string name,int clipIndex)
            : base(name)
        {        
            this.clipIndex=clipIndex;
        }

        protected BoxState() : base() { }
     }
}
