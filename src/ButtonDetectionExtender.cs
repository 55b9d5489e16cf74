/*
 * Emits no geometry, so it draws nothing but can still receive raycasts.
 */
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;
[ExecuteInEditMode]
public class ButtonDetectionExtender : Graphic {

	protected override void OnFillVBO(List<UIVertex> vbo)
    {
    }
}
