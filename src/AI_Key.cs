using UnityEngine;
using static Foam;

// This component is for key foam cells. Whenever a lock foam cell is
// a neighbor (of this cell) for a certain amount of time then they chemically
// react and the edge between the key and lock cells breaks down.
public class AI_Key : MonoBehaviour
{
	const float minTimeLockMustBeANeighbor = 1.5f;
	
	float timeSinceNeighborFound;
	Marker marker;

	void Awake()
	{
		marker = GetComponent<Marker>();
	}

	void Update()
	{
		if(marker.cell == null)
			return;
		
		// Sharing a cell with a lock marks the key as happy.
		for(int i = marker.game.countMarkers; i --> 0; )
		{
			Marker other = marker.game.getMarker(i);
			if(other != marker && other.cell == marker.cell && other.gameObject.name.Contains("lock"))
				marker.happy = true;
		}
		
		int countFound = 0;
		
		foreach(Marker other in marker.neighbors)
		{
			if(other.gameObject.name.Contains("lock"))
			{
				countFound ++;
				// 0 means no timer is running. One timer covers all lock neighbours, and any frame
				// without one resets it.
				if(timeSinceNeighborFound == 0)
					timeSinceNeighborFound = Time.time;

				if(Time.time - timeSinceNeighborFound >= minTimeLockMustBeANeighbor)
				{
					Edge e = marker.cell.findCommonEdge(other.cell);
					
					if(e != null)
					{
						// Breaking the shared edge merges the two cells into the returned cell.
						// Both markers move into it and the key sprite is hidden.
						Cell c = marker.game.breakFoamEdge(e);
						marker.cell = c;
						other.cell = c;
						
						GetComponent<SpriteRenderer>().enabled = false;
					}

					timeSinceNeighborFound = 0;
					break;
				}
			}
		}
		
		if(countFound == 0)
			timeSinceNeighborFound = 0;
	}
}
