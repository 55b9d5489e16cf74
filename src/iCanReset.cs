/// <summary>
/// Reset on reuse from AssetCatalogPool.
/// </summary>
public interface iCanReset {
	void Reset();
}
