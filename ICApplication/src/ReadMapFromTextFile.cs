using System;
using System.IO;
using System.Globalization;

namespace ICApplication
{
	/// <summary>
	/// Parses two line-based text formats into a Map: outlines (area id, vertex lines, END) and
	/// census rows (area id followed by integer values and words).
	/// </summary>
	public class ReadMapFromTextFile : IMapReader
	{
		/// <summary>
		/// Not used; each read opens its own StreamReader.
		/// </summary>
		private StreamReader inputStream = null;
		/// <summary>
		/// Counts characters of each line without the newline, so BytesRead trails BytesToRead and
		/// never reaches it exactly.
		/// </summary>
		private int bytesRead = 0;
		private int bytesToRead = 0;
		private bool isReading = false;
		private bool isFinished = false;
		private bool isAbort = false;
		private Map map = null;
	
		public ReadMapFromTextFile()
		{
		}

		/// <summary>
		/// Only sets a flag; outline reading checks it after each completed area, data reading
		/// after each line.
		/// </summary>
		public void Abort() {
			isAbort = true;
		}

		public int BytesRead {
			get { return bytesRead; }
		}

		public int BytesToRead {
			get { return bytesToRead; }
		}

		public bool IsFinished {
			get { return isFinished; }
		}

		public bool IsReading {
			get { return isReading; }
		}

		public Map Map {
			get { return map; }
			set { map = value; }
		}

		/// <summary>
		/// IsFinished is set only on normal return; IsReading is cleared however reading ends, so a
		/// throw leaves it false and IsFinished false.
		/// </summary>
		public void ReadGeo(Stream geoStream) {
			isFinished = false;
			isAbort = false;
			isReading = true;
			try {
				readGeo(geoStream);
				isFinished = true;
			} finally {
				isReading = false;
			}
		}
	
		public void ReadData(Stream dataStream) {
			isFinished = false;
			isAbort = false;
			isReading = true;
			try {
				readData(dataStream);
				isFinished = true;
			} finally {
				isReading = false;
			}
		}

		/// <summary>
		/// Both passes reset BytesRead and BytesToRead, so progress restarts from zero when data
		/// reading begins.
		/// </summary>
		public void Read(Stream geoStream, Stream dataStream) {
			isFinished = false;
			isAbort = false;
			isReading = true;
			try {
				readGeo(geoStream);
				readData(dataStream);
				isFinished = true;
			} finally {
				isReading = false;
			}
		}

		private void readGeo(Stream geoStream) {
			// Creates a map on first use so outlines can be read without a caller supplying one.
			if (map == null) map = new Map();

			bytesRead = 0;
			// Cast to int, so streams over 2 GB overflow this count; needs a seekable stream for
			// Length.
			bytesToRead = (int)geoStream.Length;
			// Disposing the reader also closes the caller's stream.
			using(StreamReader dataReader = new StreamReader(geoStream)) {
				string line;
				string separator = " ,;:"; // all spaces, komma, semicoli, comma's are used as separator
				char[] separatorChars = separator.ToCharArray();
				long counter = 0;
				MapArea activeArea = null;
				MapPolygon nextPolyon = null;
				CultureInfo usCulture = new CultureInfo("en-US");
				float[] coord = new float[4];
				// An empty stream skips the loop and adds no areas.
				bool keepReading = (line = dataReader.ReadLine()) != null;
				while (keepReading) {
					bytesRead += line.Length;
					// Trimming first makes a line holding only separators become empty and fall
					// into case 0.
					line = line.TrimStart(separatorChars);
					line = line.TrimEnd(separatorChars);
					string[] lineData = line.Split(separatorChars);
					// Split on an empty string still yields one element, so length zero must be
					// checked separately.
					int numbers = (line.Length == 0) ? 0 : lineData.Length;
					switch (numbers) {
						case 0: // empty line, no data so no need to do anything
							break;
						case 1: // Area or Polygon definition
							// "END" outside an area is ignored.
							if (lineData[0].ToUpper().StartsWith("END")) {
								if (activeArea != null) { // end of area
									map.AddArea(activeArea);
									activeArea = null;
									nextPolyon = null;
									// Abort takes effect only at an area boundary, so the current
									// area is always stored whole.
									if (isAbort) keepReading = false;
								}
							} else { // area id => new polygon
								// Parsed as ushort, so ids outside 0..65535 or non-numeric tokens
								// throw.
								int areaID = ushort.Parse(lineData[0]);
								activeArea = map.GetArea(areaID);
								if (activeArea == null) activeArea = new MapArea(areaID, map);
								// Every id line starts a new polygon; repeating an id adds another
								// polygon to the same area.
								nextPolyon = new MapPolygon(activeArea);
							}
							break;
						default: // Point/Vertex in Polygon
							if (nextPolyon == null || activeArea == null) throw new Exception("Found vertices not bound to polygon/area");
							// remove spaces around data values; copy good values once
							short valuesRead = 0;
							// Consecutive separators give empty tokens, for example "1,  2" splits
							// to "1", "", "", "2"; only non-empty tokens are kept.
							foreach (string v in lineData) {
								if (!v.Equals("") && v.IndexOfAny(separatorChars) == -1 && valuesRead < coord.Length) {
									// en-US culture so "12.5" parses with a dot whatever the
									// machine locale; values after the fourth are skipped.
									coord[valuesRead] = float.Parse(v, usCulture);
									valuesRead++;
								}
							}
							// Only the first two values are used as X and Y; any extra ones are
							// ignored.
							if (valuesRead < 2) throw new Exception("Not enough vertex data found!"); // last check on quality
							nextPolyon.AddVertex(coord[0], coord[1]);
							counter++;
							break;
					}
					// read next line
					keepReading &= (line = dataReader.ReadLine()) != null;
				}
				// An area open without END at end of file is never added to the map.
				dataReader.DiscardBufferedData();
			}
		}

		private void readData(Stream dataStream) {
			if (map == null) map = new Map();

			bytesRead = 0;
			bytesToRead = (int)dataStream.Length;
			using(StreamReader dataReader = new StreamReader(dataStream)) {
				string line;
				string separator = " ,;:"; // all spaces, komma's, ;'s and :'s are used as separator
				char[] separatorChars = separator.ToCharArray();
				// Up to 36 numbers and 36 words per line; more overflow the arrays.
				int[] value = new int[36];
				string[] description = new string[36];
				MapArea activeArea = null;
				if ((line = dataReader.ReadLine()) != null) {
					while (!isAbort && (line != null)) {
						bytesRead += line.Length;
						line = line.TrimStart(separatorChars);
						line = line.TrimEnd(separatorChars);
						string[] lineData = line.Split(separatorChars);
						// remove spaces around data values; copy good values once
						short valuesRead = 0;
						short descriptionsRead = 0;
						// A token that fails int.Parse, such as "12.5" or a name, is kept as a
						// description.
						foreach (string v in lineData) if (!v.Equals("") && v.IndexOfAny(separatorChars) == -1) {
							try {
								value[valuesRead] = int.Parse(v); // we first check for numbers
								valuesRead++;
							} catch (Exception) { // not a number so make a description of it
								description[descriptionsRead] = v;
								descriptionsRead++;
							}
						}
						// here we decide what to do with the read data
						// first value should be an ID => get the area
						// if no area found we create an area ourselves:
						if (valuesRead < 2) throw new Exception("Not enough census-data found!"); // last check on quality
						// The first integer on the line is the area id, whatever its position
						// among the words.
						int areaID = value[0];
						activeArea = map.GetArea(areaID);
						// Areas created here for ids missing from the outlines are not added to
						// the map by this method.
						if (activeArea == null) activeArea = new MapArea(areaID, map);
						// so there is always an area we can insert data into
						// further values represent influence-values; so save the value and set it enabled
						for (int v = 1; v < valuesRead; v++) {
							activeArea.InfluenceValues.Add(value[v]);
							// Index v - 1 maps the second value on the line to influence index 0.
							activeArea.EnableInfluenceValue(v - 1, 0);
						}
						// Save descriptions if any
						for (int d = 0; d < descriptionsRead; d++) activeArea.Descriptions.Add(description[d]);
						// data is saved => read next line
						if (isAbort) line = null;
						line = dataReader.ReadLine();
					}
				}
				dataReader.DiscardBufferedData();
			}
		}
	}
}
