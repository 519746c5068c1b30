using System;
using System.Collections.Generic;

public partial class Foam {
	/// <summary>
	/// A group of touching cells that mix to the same colour (wilds join any group), long enough
	/// to pop.
	/// </summary>
	[Serializable]
	public class Match {
		public const int minLength = 3;

		public List<Cell> cells = new List<Cell>();
		/// <summary>
		/// The group's colour; never wild.
		/// </summary>
		public Cell.Color color;
		public int countWilds;
		/// <summary>
		/// Cells that were in no match when the group was found.
		/// </summary>
		public int fresh;

		public int length {
			get { return cells.Count; }
		}

		public static implicit operator bool(Match m) {
			return !ReferenceEquals(m, null);
		}

		/// <summary>
		/// The group around cell through inner edges, or null when it is shorter than minLength.
		/// Clear (empty), black (rock) and lone wilds make no group; a wild takes the colour that
		/// gives it the longest group.
		/// </summary>
		public static Match Find(Cell cell) {
			if (cell == null || cell.isDead || cell.isOutsideSentinel) {
				return null;
			}
			Cell.Color mixes = cell.colorMixesTo;
			Match best = null;
			if (mixes == Cell.Color.wild) {
				var tried = new List<Cell.Color>();
				for (int i = 0, n = cell.edges.Count; i < n; ++i) {
					Cell other = cell.edges[i].neighborOf(cell);
					if (other.isOutsideSentinel || other.isDead) {
						continue;
					}
					Cell.Color c = other.colorMixesTo;
					if (!canMatch(c) || tried.Contains(c)) {
						continue;
					}
					tried.Add(c);
					Match m = flood(cell, c);
					if (best == null || m.length > best.length) {
						best = m;
					}
				}
			}
			else if (canMatch(mixes)) {
				best = flood(cell, mixes);
			}
			return (best != null && best.length >= minLength) ? best : null;
		}

		static bool canMatch(Cell.Color c) {
			return c >= Cell.Color.red && c <= Cell.Color.brown;
		}

		static int floodStamp;

		static Match flood(Cell seed, Cell.Color color) {
			int stamp = ++floodStamp;
			var m = new Match();
			m.color = color;
			var queue = new Queue<Cell>();
			seed.floodMark = stamp;
			queue.Enqueue(seed);
			while (queue.Count > 0) {
				Cell c = queue.Dequeue();
				m.cells.Add(c);
				if (c.colorMixesTo == Cell.Color.wild) {
					m.countWilds++;
				}
				if (c.match == null) {
					m.fresh++;
				}
				for (int i = 0, n = c.edges.Count; i < n; ++i) {
					Cell other = c.edges[i].neighborOf(c);
					if (other == c || other.isOutsideSentinel || other.isDead || other.floodMark == stamp) {
						continue;
					}
					Cell.Color mixes = other.colorMixesTo;
					if (mixes == color || mixes == Cell.Color.wild) {
						other.floodMark = stamp;
						queue.Enqueue(other);
					}
				}
			}
			return m;
		}

		/// <summary>
		/// Puts every cell of the group in this match.
		/// </summary>
		public void MarkCells() {
			for (int i = 0; i < cells.Count; ++i) {
				var c = cells[i];
				if (c.match != this) {
					c.match = this;
					c.age += 1u << 20;
				}
			}
		}

		/// <summary>
		/// Adds the cells of m (of the same colour) that this match lacks; true if any were added.
		/// </summary>
		public bool AddNewCellsFrom(Match m) {
			if (m == null || m == this || m.color != color) {
				return false;
			}
			bool added = false;
			for (int i = 0; i < m.cells.Count; ++i) {
				var c = m.cells[i];
				if (cells.Contains(c)) {
					continue;
				}
				cells.Add(c);
				if (c.colorMixesTo == Cell.Color.wild) {
					countWilds++;
				}
				if (c.match == null) {
					fresh++;
				}
				c.match = this;
				added = true;
			}
			return added;
		}

		/// <summary>
		/// The rank-th most recently touched live cell of the group's colour (0 = the latest), or
		/// null.
		/// </summary>
		public Cell FindMostRecentCell(int rank) {
			var candidates = new List<Cell>();
			for (int i = 0; i < cells.Count; ++i) {
				var c = cells[i];
				if (!c.isDead && c.colorMixesTo == color && !candidates.Contains(c)) {
					candidates.Add(c);
				}
			}
			// latest stamp first; equal stamps keep the later cell of the group first
			candidates.Reverse();
			var sorted = new List<Cell>(candidates);
			sorted.Sort((a, b) => {
				int cmp = b.recent.CompareTo(a.recent);
				return cmp != 0 ? cmp : candidates.IndexOf(a).CompareTo(candidates.IndexOf(b));
			});
			return (rank >= 0 && rank < sorted.Count) ? sorted[rank] : null;
		}
	}
}
