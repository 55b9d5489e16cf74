/*
 * Lets an implementer give its own preview position and scale.
 */
using UnityEngine;

public interface ICustomPreview {
	Vector3 PreviewPosition { get; }
	Vector3 PreviewScale { get; }
}
