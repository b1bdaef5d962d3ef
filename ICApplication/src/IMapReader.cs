/*
 * Contract for filling a Map from geometry and data streams, with byte counters and status flags
 * that callers can poll and an Abort request.
 */
using System.IO;

namespace ICApplication
{
	public interface IMapReader
	{
		void ReadGeo(Stream geoStream);
		void ReadData(Stream dataStream);
		void Read(Stream geoStream, Stream dataStream);
		void Abort();
	
		Map	Map { get; set; }
		bool IsFinished { get; }
		bool IsReading { get; }
		int BytesRead { get; }
		int BytesToRead { get; }
	}

}
