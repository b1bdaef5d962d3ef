/*
 * Serializable value holding a command string and the index of the player it targets; Logic uses
 * that index to pick a boxer.
 */
using Purple.Serialization;

namespace PunchNCrunch.Server
{
	public struct Command
	{
		#region Properties
		[Serialize]string commandString;
		[Serialize]int playerNum;

		public string CommandString
		{
			get { return commandString; }
		}
		public int PlayerNumber
		{
			get { return playerNum; }
		}
		#endregion

		public Command(string commandString, int playerNum)
		{
			this.commandString = commandString;
			this.playerNum = playerNum;
		}
	}
}
