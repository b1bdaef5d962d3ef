/*
 * Delegate signatures matching the map reader's geometry, data and combined stream reads, plus a
 * parameterless tessellation callback.
 */
namespace ICApplication
{
	public delegate void MapReaderReadGeoDelegate(System.IO.Stream geoStream);
	public delegate void MapReaderReadDataDelegate(System.IO.Stream dataStream);
	public delegate void MapReaderReadDelegate(System.IO.Stream geoStream, System.IO.Stream dataStream);
	public delegate void MapTesselateDelegate();
}
