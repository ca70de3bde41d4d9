/*
 * Lays out a grid of GridSize cells spaced by GridOffset around the transform, picks random cells,
 * and draws every cell as a gizmo cube.
 */
using UnityEngine;

public class T6SimpleGrid : T6MonoBehaviour
{
    public Point GridSize;
    public Point GridOffset;

    public Vector3 GetRandomPosition()
    {
        // The int overload of Random.Range excludes the upper bound, so X runs from 0 to
        // GridSize.x - 1.
        int X = Random.Range(0, (int)GridSize.x);
        int Y = Random.Range(0, (int)GridSize.y);
        return GetPosition(X,Y);
    }

    public Vector3 GetPosition(int x,int y)
    {
        // With GridSize (4, 2) and GridOffset (1, 1), the offsets are 1 and 0.5, so cell (2, 1)
        // lies at (1 - 2, 0.5 - 1, 0) = (-1, -0.5, 0) from the transform.
        float XOffset = (GridSize.x) * GridOffset.x 
            * 0.25f;
        float YOffset = (GridSize.y) * GridOffset.y 
            * 0.25f;
        return transform.position + new Vector3(XOffset-GridOffset.x*x, YOffset + GridOffset.y*-y, 0);
    }

    public Vector3 GetPosition(int Index)
    {
        for(int x = 0;
            x < GridSize.x; x++)
        {
            for(int y = 0; y < GridSize.y; y++)
            {
                // The index numbers cells as x * GridSize.y + y; an index with no match returns
                // the world origin, not the transform's position.
                if(y + Mathf.FloorToInt(x* GridSize.y) == Index)
                {
                    return GetPosition(x, y);
                }
            }
        }
        return Vector3.zero;
    }

    public int Size()
    {
        return Mathf.FloorToInt(GridSize.x * GridSize.y);
    }

    public void OnDrawGizmos()
    {
        for (int i = 0; i < Size(); i++)
        {
            Gizmos.DrawCube(
                GetPosition(i),
                Vector3.one*0.1f);
        }
    }
}
