using UnityEngine;

#if ENABLE_IL2CPP
using Unity.IL2CPP.CompilerServices;
[Il2CppSetOption (Option.NullChecks, false)]
[Il2CppSetOption (Option.ArrayBoundsChecks, false)]
#endif
class WildMatchTracker {
	ListFast<Entry> db = new ListFast<Entry>(32);

	#if ENABLE_IL2CPP
	[Il2CppSetOption (Option.NullChecks, false)]
	#endif
	class Entry {
		public Foam.Cell wild;
		public Foam.Cell match;
		public Foam.Cell.Color color;

		public Entry (Foam.Cell wild, Foam.Cell match) {
			this.wild = wild;
			this.match = match;
			this.color = match.colorMixesTo;
		}
	}

	public WildMatchTracker () {
	}

	public void Reset () {
		this.db.Clear();
	}

	public void Register (Foam.Cell wild, Foam.Cell match) {
		const Foam.Cell.Color colorInvalid = Foam.Cell.Color._Trash;
		var colorWildMixesTo = match.colorMixesTo;
		if (match.isDead || colorWildMixesTo>=colorInvalid || colorWildMixesTo==Foam.Cell.Color.Rock)
			return;

		for (var i=this.db.Count-1; i>=0; i--) {
			var entry = this.db[i];
			if (entry.wild==wild && entry.match==match)
				return;
		}
			
		this.db.Add( new Entry(wild, match) );
	}
	
	public void UnRegister (Foam.Cell wild) {
		var last = this.db.Count;
		for (var i=0; i<last; i++) {
			var entry = this.db[i];
			if (entry.wild==wild) {
				last--;
				if (last>0)
					this.db[i] = this.db[last];
				this.db.RemoveAt(last);
				i--;
			}
		}
	}

	public int PopCell (Foam.Cell wild, UIColorCounters ui, Vector2 posWorld, ColorSet colorset) {
		var count = 0;
		var last = this.db.Count;
		for (var i=0; i<last; i++) {
			var entry = this.db[i];
			if (entry.wild == wild) {
				ui.createNewBeadAt(posWorld, entry.color, colorset.colors);
				count++;

				last--;
				if (last>0)
					this.db[i] = this.db[last];
				this.db.RemoveAt(last);
				i--;
			}
		}
		return count;
	}

	public void Reassign (Foam.Cell oldCell, Foam.Cell newCell) {
		var last = this.db.Count;
		for (var i=0; i<last; i++) {
			var entry = this.db[i];
			if (entry.wild==oldCell) {
				entry.wild = newCell;
			} else if (entry.match==oldCell) {
				entry.match = newCell;
			}
		}
	}
}
