/*
 * Tags the nodes of the first A* grid graph over a rectangle of cells. SetGraph must run before
 * SetNodes, which reads the cached graph.
 */
using UnityEngine;
using Pathfinding;

public class AStarHelper {
	private static GridGraph Current;
	private static GraphNode node;


    private static int buffer = 2;

    private static int XMin, XMax, ZMin, ZMax;

	public static void SetGraph () {
        if (!AstarPath.active) return;
		Current = AstarPath.active.graphs[0] as GridGraph;
	}

	public static void SetNodes(Int3 bottomLeft, Int3 TopRight, uint Tag) {
        if (!AstarPath.active) return;
        // The rectangle is widened by buffer cells and clamped to the grid, and the loops stop
        // before XMax and ZMax, so bottomLeft.x 5 and TopRight.x 10 tag columns 3 through 11.
        XMin = bottomLeft.x - buffer;
        XMax = TopRight.x + buffer;
        ZMin = bottomLeft.z - buffer;
        ZMax = TopRight.z + buffer;

        if(ZMin < 0) {
            ZMin = 0;
        }
        if (XMin < 0) {
            XMin = 0;
        }

        if (XMax >= Current.Width) {
            XMax = Current.Width;
        }

        if (ZMax >= Current.Depth) {
            ZMax = Current.Depth;
        }

        for (int x = XMin; x < XMax; x++) {
            for (int z = ZMin; z < ZMax; z++) {
                node = Current.FastGetNode(x, z);

                if (HigherPriority(Tag, node.Tag)) {
                    node.Tag = Tag;
                }
            }
        }
		
	}

    /// <summary>
    /// A new tag replaces the old one when either is 0, or when the new tag is 4.
    /// </summary>
    private static bool HigherPriority(uint NewTag, uint OldTag) {

        if(OldTag == 0 || NewTag == 0) {
            return true;
        }

        if(NewTag == 4) {
            return true;
        }

        return false;
    }
}
