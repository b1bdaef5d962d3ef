// Stand-in for the engine library (Purple), which is not available: mouse gestures. A gesture is a
// stroke resampled into equally long segments; gestures match by how closely their segment
// directions agree.
using System;
using System.Collections.Generic;
using Purple.Math;
using Purple.Serialization;

namespace Purple.AI
{
	public class Gesture
	{
		[Serialize(true)]
		string name;
		[Serialize(true)]
		Vector2[] segments;
		bool enabled = true;

		Gesture()
		{
		}

		public Gesture(int segmentCount)
		{
			segments = new Vector2[segmentCount];
		}

		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>Disabled gestures are left out when matching.</summary>
		public bool Enabled
		{
			get { return enabled; }
			set { enabled = value; }
		}

		/// <summary>The steps from one point of the stroke to the next.</summary>
		public Vector2[] Segments
		{
			get { return segments; }
		}

		/// <summary>The box around the stroke's points, starting at the origin.</summary>
		public AABB BoundingBox
		{
			get
			{
				Vector2 pos = new Vector2(0, 0);
				Vector2 min = pos, max = pos;
				foreach (Vector2 segment in segments)
				{
					pos = new Vector2(pos.X + segment.X, pos.Y + segment.Y);
					min = new Vector2(System.Math.Min(min.X, pos.X), System.Math.Min(min.Y, pos.Y));
					max = new Vector2(System.Math.Max(max.X, pos.X), System.Math.Max(max.Y, pos.Y));
				}
				return new AABB(new Vector3(min.X, min.Y, 0), new Vector3(max.X, max.Y, 0));
			}
		}

		/// <summary>1 for the same stroke shape (at any size), down to 0 for opposite directions.</summary>
		internal float Compare(Gesture other)
		{
			int count = System.Math.Min(segments.Length, other.segments.Length);
			if (count == 0)
				return 0;
			float lengthA = 0, lengthB = 0;
			for (int i = 0; i < count; i++)
			{
				lengthA += Length(segments[i]);
				lengthB += Length(other.segments[i]);
			}
			if (lengthA <= 0 || lengthB <= 0)
				return 0;
			float difference = 0;
			for (int i = 0; i < count; i++)
			{
				float dx = segments[i].X / lengthA - other.segments[i].X / lengthB;
				float dy = segments[i].Y / lengthA - other.segments[i].Y / lengthB;
				difference += (float)System.Math.Sqrt(dx * dx + dy * dy);
			}
			// Each path has length 1, so the summed difference lies between 0 and 2.
			return System.Math.Max(0, 1 - difference / 2);
		}

		static float Length(Vector2 v)
		{
			return (float)System.Math.Sqrt(v.X * v.X + v.Y * v.Y);
		}
	}

	/// <summary>A list of gestures to match strokes against.</summary>
	public class Gestures
	{
		readonly List<Gesture> list = new List<Gesture>();

		public int Count
		{
			get { return list.Count; }
		}

		public Gesture this[int index]
		{
			get { return list[index]; }
		}

		public void AddRange(Gesture[] gestures)
		{
			list.AddRange(gestures);
		}

		public Gesture[] FindAll(string name)
		{
			return list.FindAll(g => g.Name == name).ToArray();
		}

		/// <summary>The index of the enabled gesture closest to the given one, with its accuracy (0 to 1);
		/// -1 if no gesture is enabled.</summary>
		public int MatchIndex(Gesture gesture, out float accuracy)
		{
			int best = -1;
			accuracy = 0;
			for (int i = 0; i < list.Count; i++)
			{
				if (!list[i].Enabled)
					continue;
				float value = list[i].Compare(gesture);
				if (best == -1 || value > accuracy)
				{
					best = i;
					accuracy = value;
				}
			}
			return best;
		}

		/// <summary>The enabled gesture closest to the given one; null if none is enabled.</summary>
		public Gesture Match(Gesture gesture, out float accuracy)
		{
			int index = MatchIndex(gesture, out accuracy);
			return index == -1 ? null : list[index];
		}

		public Gesture Match(Gesture gesture)
		{
			float accuracy;
			return Match(gesture, out accuracy);
		}
	}

	/// <summary>Records a mouse stroke point by point and resamples it into a gesture.</summary>
	public class GestureBuilder
	{
		readonly int maxPoints;
		readonly List<Vector2> points = new List<Vector2>();
		float pathLength;

		public GestureBuilder(int maxPoints)
		{
			this.maxPoints = maxPoints;
		}

		public int Count
		{
			get { return points.Count; }
		}

		public float PathLength
		{
			get { return pathLength; }
		}

		public void Reset()
		{
			points.Clear();
			pathLength = 0;
		}

		/// <summary>Adds a point unless it repeats the last one or the stroke is full; true if added.</summary>
		public bool AddPoint(Vector2 point, float deltaTime)
		{
			if (points.Count >= maxPoints)
				return false;
			if (points.Count > 0)
			{
				Vector2 last = points[points.Count - 1];
				float dx = point.X - last.X, dy = point.Y - last.Y;
				if (dx == 0 && dy == 0)
					return false;
				pathLength += (float)System.Math.Sqrt(dx * dx + dy * dy);
			}
			points.Add(point);
			return true;
		}

		/// <summary>Divides the stroke into as many equally long segments as the gesture has.</summary>
		public void Fill(Gesture gesture)
		{
			Vector2[] segments = gesture.Segments;
			Vector2 previous = At(0);
			for (int i = 0; i < segments.Length; i++)
			{
				Vector2 next = At(pathLength * (i + 1) / segments.Length);
				segments[i] = new Vector2(next.X - previous.X, next.Y - previous.Y);
				previous = next;
			}
		}

		/// <summary>The point at the given distance along the stroke.</summary>
		Vector2 At(float distance)
		{
			if (points.Count == 0)
				return new Vector2(0, 0);
			for (int i = 1; i < points.Count; i++)
			{
				Vector2 a = points[i - 1], b = points[i];
				float dx = b.X - a.X, dy = b.Y - a.Y;
				float length = (float)System.Math.Sqrt(dx * dx + dy * dy);
				if (distance <= length)
				{
					float f = length > 0 ? distance / length : 0;
					return new Vector2(a.X + dx * f, a.Y + dy * f);
				}
				distance -= length;
			}
			return points[points.Count - 1];
		}
	}
}
