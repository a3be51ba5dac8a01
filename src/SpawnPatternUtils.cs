/*
 * Static helpers for editing chunk spawn patterns on a square grid where each cell is a flat
 * index, row times resolution plus column. Each pattern's object list is kept sorted by that
 * index, which the insert and row-search helpers depend on. Footprint helpers mark or test the
 * cells a multi-cell building covers in a byte array. Difficulty helpers map between object counts
 * and a 1-100 difficulty scale.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnPatternUtils : MonoBehaviour
{
	public static int minBuildingCount = 30;	// used in the editor
	public static int maxBuildingCount = 75;
	public static int maxComplexity = 100;
	
	public static float mGridSize = 960f; 	// size of grid (units)
	public static float mGridSubdivisions = 64f;			// grid per pattern
	
	public static float GetSubdivSize()
	{
		// With these values each subdivision is 960 / 64 = 15 units.
		return mGridSize / mGridSubdivisions;
	}
	
	// static random access function for spawn grid methods:
	public static int GetSpaceIndex( int row, int col )
	{
		int res = WorldSpawnManager.mChunkSubgridSubdivisions;
		// For a resolution of 64, row 2 and column 5 give 2 * 64 + 5 = 133; GetSpaceRowCol
		// reverses it with division and remainder.
		return row * res + col;
	}
	
	// this method is slower, is used when restoring a save or during editor time.  
	// don't use this often during runtime
	public static void GetSpaceRowCol( int spaceIndex, out int row, out int col )
	{
		int res = WorldSpawnManager.mChunkSubgridSubdivisions;
		row = spaceIndex / res;
		col = spaceIndex % res;
	}
	
	// patterns are kept sorted by grid index:
	private static ushort FindInsertIndex( ChunkSpawnPattern p, int gridIndex )
	{
		List<WorldObj> spawnObjects = p.spawnObjects;
		// Walks back from the end while entries have an index at or above the target. For indexes
		// [3,7,7,9] and target 7 the result is 1, so a new object goes before any object with an
		// equal index.
		ushort insertIndex = (ushort)spawnObjects.Count;
		for( int i = spawnObjects.Count - 1; i >= 0; i-- )
		{
			if( spawnObjects[i].gridIdx < gridIndex )
			{
				break;
			}
			insertIndex--;
		}
		
		return insertIndex;
	}

	public static void AddObjectToPattern( ChunkSpawnPattern p, int gridIdx, int objectValue = 0, string eventID = "" )
	{
		// the arrays should be sorted
		ushort insertIndex = FindInsertIndex( p, gridIdx );
		p.spawnObjects.Insert( insertIndex, new WorldObj( gridIdx, objectValue ) );
	}
	
	public static void RemoveObjectFromPattern( ChunkSpawnPattern p, WorldObj objToRemove )
	{
		// Removes only the first matching entry.
		p.spawnObjects.Remove(objToRemove);
	}

	public static void RemoveObjectFromPatternAtIdx( ChunkSpawnPattern p, int gridIdx )
	{
		for( int i = 0; i < p.spawnObjects.Count; i++ )
		{
			// Only the first object at this grid index is removed.
			if( gridIdx == p.spawnObjects[i].gridIdx )
			{
				p.spawnObjects.RemoveAt(i);
				return;
			}
		}
	}
	
	public static int GetObjectIndexAtGridIndex( ChunkSpawnPattern p, int gridIndex )
	{
		for( int i = 0; i < p.spawnObjects.Count; i++ )
		{
			if( gridIndex == p.spawnObjects[i].gridIdx )
			{
				return i;
			}
		}
		
		return -1;
	}

	public static int FindRowStartIdx( ChunkSpawnPattern p, int row )
	{
		// The search stops at the first object past this row's last cell, which is correct only
		// while the list stays sorted by grid index.
		int idxStart = GetSpaceIndex( row, 0 ); 
		int idxEnd = GetSpaceIndex( row, WorldSpawnManager.mChunkSubgridSubdivisions - 1 );
		
		// dirty loop exit on first pattern element above threshold
		for( int i = 0; i < p.spawnObjects.Count; i++ )
		{
			int gridIdx = p.spawnObjects[i].gridIdx;
			if( gridIdx > idxEnd )
			{
				// not found, begining of next row
				break;
			}
			
			if( gridIdx >= idxStart )
			{
				return i;
			}
		}
		
		return -1;
	}

	public static void CalculatePatternMetadata( SpawnPatternCollection patterns, WorldDefinition world )
	{
		int numObjects = world.ObjectDefinitions.Count;
		int i = 0;
		foreach( ChunkSpawnPattern pattern in patterns.mPatterns )
		{
			// Counts are rebuilt from scratch for every pattern, so earlier counts are discarded.
			pattern.mClassCounts = new int[numObjects];
			foreach( WorldObj obj in pattern.spawnObjects )
			{
				if( obj.classIdx > world.ObjectDefinitions.Count - 1 )
				{
					Debug.LogWarning( "Object in pattern " + i + " has object index out of range: " + obj.classIdx );
					continue;
				}

				if( world.ObjectDefinitions[ obj.classIdx ].prefab == null )
				{
					Debug.LogWarning( "Patterns reference object with null prefab! Index: " + obj.classIdx + ". ID: " + world.ObjectDefinitions[ obj.classIdx ].id );
				}
				else if( obj.classIdx < numObjects )
				{
					// Disabled objects are skipped, so the counts cover only objects that will
					// spawn.
					if( !obj.disabled )
						pattern.mClassCounts[ obj.classIdx ]++;
				}
				else
				{
					Debug.LogWarning( "Error, pattern index " + i + " has invalid building class: " + obj.classIdx + " at grid position " + obj.gridIdx );
				}
			}
			i++;
		}
	}

	// place occupied spaces -> 
	public static void PlaceBuildingFootprint( byte[] footprintSpaces, int rootRow, int rootCol, GridPoint[] spacesToPlace, byte valueToSet = 1 )
	{
		int count = spacesToPlace.Length;
		for( int i = 0; i < count; i++ )
		{
			int row = spacesToPlace[i].row + rootRow;
			int col = spacesToPlace[i].col + rootCol;

			// Footprint offsets are relative to the root cell; computed indexes outside the array
			// are skipped.
			int idx = row * WorldSpawnManager.mChunkSubgridSubdivisions + col;
			if( idx >= 0 && idx < footprintSpaces.Length )
				footprintSpaces[idx] = valueToSet;
		}
	}
	
	public static int CalcNumBuildingsForDifficulty( float difficulty )
	{
		// Difficulty is on a 0-100 scale. For 50 this gives 30 + 50 * 45 / 100 = 52.5, truncated
		// to 52, and the clamp keeps the result between 30 and 75.
		int val = (int)( minBuildingCount + difficulty * ( maxBuildingCount - minBuildingCount ) / 100 );
		return Mathf.Clamp( val, minBuildingCount, maxBuildingCount );
	}
		
	public static int CalcPatternDefaultDifficulty( ChunkSpawnPattern p )
	{
		int bcount = p.spawnObjects.Count;
		
		// The inverse of the count mapping: 48 objects give 100 * 18 / 45 = 40, and 30 or fewer
		// give 1 because of the clamp.
		return Mathf.Clamp( (int)( 100f * ( bcount - minBuildingCount ) / ( maxBuildingCount - minBuildingCount ) ), 1, 100 );
	}
	
	
	public static ChunkSpawnPattern GetNewSpawnPattern()
	{
		return new ChunkSpawnPattern();
	}
	
	public static bool IsSpaceTaken( int rootRow, int rootCol, ChunkSpawnPattern pattern )
	{
		// Only objects rooted at exactly this cell count; cells covered by another building's
		// footprint are not detected here.
		int spaceIndex = GetSpaceIndex( rootRow, rootCol );
		for( int i = 0; i < pattern.spawnObjects.Count; i++ )
		{
			if( pattern.spawnObjects[i].gridIdx == spaceIndex )
			{
				return true;
			}
		}
		
		return false;
	}

	public static bool CheckBuildingFootprintForSpace( byte[] existingFootprint, int rootRow, int rootCol, GridPoint[] spacesToCheck )
	{		
		int count = spacesToCheck.Length;
		int res = WorldSpawnManager.mChunkSubgridSubdivisions;	
		for( int i = 0; i < count; i++ )
		{
			int row = spacesToCheck[i].row + rootRow;
			int col = spacesToCheck[i].col + rootCol;
			
			// Any footprint cell off the grid rejects the placement, and so does any cell already
			// marked in the existing footprint.
			if( row < 0 || row >= res || col < 0 || col >= res )
			{
				return false;
			}
			
			int idx = row * res + col;
			if( existingFootprint[ idx ] != 0 )
			{
				return false;
			}
		}
		
		return true;
	}
	
	public static void UpdateBuildingState( int classIdx, int gridIdx, ChunkSpawnPattern pattern, bool delete, 
		WorldDefinition world )
	{
		if( delete )
		{
			// delete part of pattern:
			RemoveObjectFromPatternAtIdx( pattern, gridIdx );
		}
		else
		{
			// add part of pattern:
			AddObjectToPattern( pattern, gridIdx, classIdx );
		}
	}
}
