/*
 * Returns Priority as sortOrderPriority, used when ordering hits from different raycasters.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicRaycasterFix : GraphicRaycaster{

    public int Priority = 0;

    public override int sortOrderPriority
    {
        get
        {
            return Priority;
        }
    }

}
