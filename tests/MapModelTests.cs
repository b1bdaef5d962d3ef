using System;
using System.IO;
using System.Linq;
using System.Text;
using ICApplication;
using Xunit;

public class MapModelTests
{
	// Each test shifts its coordinates, since the vertex pool is shared by the whole process.
	static string Gen(int dx) {
		return string.Format("1\n{0} 0\n{1} 0\n{1} 10\n{0} 10\nEND\n2\n{1},0\n{2},0\n{2},10\n{1},10\nEND\nEND\n", dx, dx + 10, dx + 30);
	}

	static Stream Text(string s) { return new MemoryStream(Encoding.ASCII.GetBytes(s)); }

	static Map ReadGeo(string gen) {
		ReadMapFromTextFile reader = new ReadMapFromTextFile();
		reader.ReadGeo(Text(gen));
		Assert.True(reader.IsFinished);
		return reader.Map;
	}

	[Fact]
	public void ReadingGenGivesAreasPolygonsAndBounds() {
		Map map = ReadGeo(Gen(1000));
		Assert.Equal(2, map.Areas.Count);
		Assert.Equal(2, map.Polygons.Count);
		Assert.Equal(4, map.GetArea(1).Cast<System.Collections.DictionaryEntry>().Select(e => ((MapPolygon)e.Value).Count).Single());
		Assert.Equal(1000, map.Minimum.X);
		Assert.Equal(0, map.Minimum.Y);
		Assert.Equal(1030, map.Maximum.X);
		Assert.Equal(10, map.Maximum.Y);
		Assert.Equal(300, map.Expanse);
	}

	[Fact]
	public void TesselatingGivesNMinusTwoTrianglesPerConvexPolygon() {
		Map map = ReadGeo(Gen(2000) + "3\n0 100\n10 100\n15 105\n10 110\n0 110\n-5 105\nEND\n");
		map.Tesselate();
		Assert.Equal(Map.States.FinishedTesselation, map.State);
		Assert.Equal(new[] { 2, 2, 4 }, map.Areas.Cast<MapArea>().Select(a => a.Cast<System.Collections.DictionaryEntry>().Sum(e => ((MapPolygon)e.Value).Triangles.Count)).ToArray());
		Assert.Equal(8, map.GetTrianglesCount());
		// The corner shared by both squares lies in triangles of both areas.
		MapVertex shared = MapVertexPool.Instance.Get(2010, 0);
		Assert.Contains(shared.InTriangles.Keys.Cast<MapTriangle>(), t => t.Parent.Area.AreaNumber == 1);
		Assert.Contains(shared.InTriangles.Keys.Cast<MapTriangle>(), t => t.Parent.Area.AreaNumber == 2);
	}

	[Fact]
	public void DataAttachesInfluenceAndWeightsAgainstTheAverage() {
		ReadMapFromTextFile reader = new ReadMapFromTextFile();
		reader.ReadGeo(Text(Gen(3000)));
		Map map = reader.Map;
		// Weighted values read before any data must not leave a stale maximum behind.
		Assert.Equal(0, map.GetArea(1).WeightedInfluenceValue);
		reader.ReadData(Text("1 100 Northland\n2 900 Southland\n"));
		Assert.Equal(new object[] { 100 }, map.GetArea(1).InfluenceValues.Cast<object>().ToArray());
		Assert.Equal(new object[] { "Northland" }, map.GetArea(1).Descriptions.Cast<object>().ToArray());
		map.EnableInfluenceValue(0, 1);
		Assert.Equal(900, map.MaxAreaInfluence);
		// Influence 500 on average over an average expanse of 150: area 1 (expanse 100, value
		// 100) lies below what its size expects, area 2 (200, 900) above.
		Assert.Equal(7f / 12, map.GetArea(1).WeightedInfluenceValue, 4);
		Assert.Equal(-7f / 12, map.GetArea(2).WeightedInfluenceValue, 4);
	}

	[Theory]
	[InlineData("0 0\n1 1\n", true, "Found vertices not bound to polygon/area")]
	[InlineData("1 100\n\n", false, "Not enough census-data found!")]
	public void ReaderRejectsMalformedLines(string text, bool geo, string message) {
		ReadMapFromTextFile reader = new ReadMapFromTextFile();
		Exception e = Assert.ThrowsAny<Exception>(() => { if (geo) reader.ReadGeo(Text(text)); else reader.ReadData(Text(text)); });
		Assert.Equal(message, e.Message);
	}
}
