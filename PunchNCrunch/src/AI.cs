/*
 * Base for boxer controllers: SetBoxers stores the player and enemy boxers, then calls Reset so
 * subclasses reinitialise.
 */
using Purple;

namespace PunchNCrunch
{
	public abstract class AI
	{
		#region Properties
		protected Boxer player,enemy;
		#endregion

		public void SetBoxers(Boxer player,Boxer enemy)
		{
			this.player = player;
			this.enemy = enemy;
			
			Reset();
		}

		public abstract void Update(float deltaTime);
		public abstract void Reset();
		public abstract void Knockdown();
	}
}
