/*
 * One track's beats: parallel arrays of times, volumes and drop counts, with Index as the next
 * beat to test in the current loop.
 */
namespace PunchNCrunch.GameStates
{
	public class Instrument
	{
		public float[] Beats;
		public float[] Volumes;
		public int[] PlayedCounter;
		public int Index;
		public float Probability;
		public float TotalVolume;

		public Instrument(int count, float probability)
		{
			Beats = new float[count];
			Volumes = new float[count];
			PlayedCounter = new int[count];
			Probability = probability;
			Index = 0;
		}
	}
}
