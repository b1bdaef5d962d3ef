using System;
using Purple.Actions;
using Purple.IO;
using Purple.Serialization;

namespace PunchNCrunch
{
	internal struct AsyncItem
	{
		public AsyncCallback Callback;
		public IAsyncResult Result;
		public object State;

		public AsyncItem(AsyncCallback callback, object state)
		{
			Callback = callback;
			State = state;
			Result = null;
		}
	}


	public struct HiscoreEntry : System.IComparable
	{
		[Serialize(true)]
		public string Name;
		[Serialize(true)]
		public int Score;
		[Serialize(true)]
		public long timeValue;
		
		/// <summary>
		/// The game mode this highscore was achieved in
		/// </summary>
		[Serialize(true)]
		public string GameMode;
		[Serialize(true)]
		public string Param1;

		public HiscoreEntry(string name, int score, System.DateTime dateTime)
		{
			Name = name;
			Score = score;
			// Stored as ticks so it serializes as a plain number; ToString turns it back into a
			// date.
			timeValue = dateTime.Ticks;
			GameMode = null;
			Param1 = "";
		}

		#region IComparable Member

		/// <summary>
		/// Sorts higher scores first; with equal scores the earlier entry comes first, and entries
		/// with equal score and date compare as equal.
		/// </summary>
		public int CompareTo(object obj)
		{
			HiscoreEntry other = (HiscoreEntry)obj;
			if (this.Score > other.Score)
				return -1;
			else if (this.Score < other.Score)
				return 1;
			else // They were equal and so are sorted by date then
			{
				return this.timeValue.CompareTo(other.timeValue);
			}
		}

		#endregion

		public override string ToString()
		{
			System.DateTime dateTime = new System.DateTime(timeValue);
			return Name + " " + Score + " " + dateTime;
		}
	}
}
