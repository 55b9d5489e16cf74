using System.Collections;

/// <summary>
/// Builds land-specific art after placement; the routine yields float progress, a ResourceRequest or null.
/// </summary>
public interface iEnvironmentPass {
	IEnumerator EnvironmentPass(string LandID, IDictionary Data);
}
