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

	// A 10 x 10 square from (x, y) as one polygon of a new area, added to the map when there is one.
	static MapArea Square(Map map, int number, int x, int y = 0) {
		MapArea area = new MapArea(number, map);
		new MapPolygon(area, new System.Collections.ArrayList { new MapVertex(x, y), new MapVertex(x + 10, y), new MapVertex(x + 10, y + 10), new MapVertex(x, y + 10) });
		if (map != null) map.AddArea(area);
		return area;
	}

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
		// The figures follow areas added and removed after they were read.
		Assert.Equal(150, map.AverageAreaExpanse);
		Square(map, 3, 1100);
		Assert.Equal(400, map.Expanse);
		Assert.Equal(400f / 3, map.AverageAreaExpanse, 4);
		map.RemoveArea(2);
		Assert.Equal(200, map.Expanse);
		Assert.Equal(100, map.AverageAreaExpanse);
		Square(map, 4, 1200);
		Assert.Equal(1000, map.Minimum.X);
		Assert.Equal(1210, map.Maximum.X);
		foreach (int area in new[] { 1, 3, 4 })
			map.RemoveArea(area);
		Square(map, 5, 1300);
		Assert.Equal(100, map.Expanse);
		Assert.Equal(100, map.AverageAreaExpanse);
		map.AddArea(new MapArea(6, map));
		Assert.Equal(50, map.AverageAreaExpanse);
		map.AddPolygon(new MapPolygon(map.GetArea(5), new System.Collections.ArrayList { new MapVertex(1400, 0), new MapVertex(1410, 0), new MapVertex(1410, 10) }));
		Assert.Equal(150, map.Expanse);
	}

	[Fact]
	public void AreasAndPolygonsFollowTheirChanges() {
		// An area's expanse and its polygons by position.
		MapArea area = Square(null, 1, 5000);
		MapPolygon second = new MapPolygon(area, new System.Collections.ArrayList { new MapVertex(5020, 0), new MapVertex(5040, 0), new MapVertex(5040, 10) });
		Assert.Equal(200, area.Expanse);
		MapPolygon first = (MapPolygon)area[0];
		Assert.Same(second, area[1]);
		area[1] = second;
		Assert.Equal(2, area.Count);
		area.RemovePolygon(second);
		Assert.Equal(100, area.Expanse);
		area.RemoveAt(0);
		Assert.Equal(0, area.Expanse);
		// A polygon's bounds after a vertex is removed and another added.
		Assert.Equal(5010, first.Maximum.X);
		first.RemoveVertex(first[3]);
		first.AddVertex(5005, 10);
		Assert.Equal(5000, first.Minimum.X);
		Assert.Equal(75, first.Expanse);
		// A vertex set by position counts like an added one.
		first[3] = new MapVertex(5000, 20);
		Assert.Equal(20, first.Maximum.Y);
		Assert.Equal(150, first.Expanse);
		Assert.Same(first[3], MapVertexPool.Instance.Get(5000, 20));
		Assert.Contains(first.PolygonNumber, first[3].BelongsTo.Keys.Cast<int>());
		// A read-only polygon takes no vertices.
		ReadonlyMapPolygon empty = new ReadonlyMapPolygon((MapArea)null);
		empty.AddVertex(new MapVertex(5100, 0));
		empty.AddVertex(5100, 10);
		empty.AddVertices(new[] { new MapVertex(5110, 0) });
		Assert.Empty(((MapPolygon)empty).Vertices);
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
		// A changed outline is tesselated again.
		MapPolygon square = (MapPolygon)map.GetArea(1)[0];
		square.AddVertex(1995, 5);
		Assert.Equal(3, square.Triangles.Count);
		Assert.Equal(9, square.Vertices.Cast<MapVertex>().Sum(v => v.InTriangles.Keys.Cast<MapTriangle>().Count(t => t.Parent == square)));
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
		map.GetArea(1).InfluenceValues = new System.Collections.ArrayList { 300 };
		Assert.Equal(300, map.GetArea(1).InfluenceValue);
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
