/*
 * Records one command issued by a player, identified by index, with flags marking it as an attack,
 * defence or dodge.
 */
namespace PunchNCrunch {
  using Purple;

  public class HistoryEvent {
    public int    PlayerIndex;
    public bool   IsAttack, IsDefend, IsDodge;
    public string Command;

    public HistoryEvent(int playerIndex, string command, bool isAttack, bool isDefend, bool isDodge) {
      PlayerIndex = playerIndex;
      Command = command;
      IsAttack = isAttack; IsDefend = isDefend; IsDodge = isDodge;
    }
  }
}
