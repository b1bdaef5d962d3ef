/*
 * Singleton dispatcher: InitBoxers must run first, and DoCommand then forwards a command string to
 * boxer 0 (player) or boxer 1 (enemy).
 */
namespace PunchNCrunch.Server
{
	public class Logic
	{
		#region Statics
		private static Logic instance = new Logic();
		public static Logic Instance
		{
			get { return instance; }
		}
		#endregion

		Boxer[] boxers;

		public Logic()
		{
		}

		public void InitBoxers(Boxer player, Boxer enemy)
		{
			boxers = new Boxer[] { player, enemy };
		}

		public void DoCommand(Command command)
		{
			boxers[command.PlayerNumber].DoCommand(command.CommandString);
		}
	}
}
