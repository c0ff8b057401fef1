/// <summary>
/// Selects one of the three coordinate axes: X, Y or Z.
/// </summary>
public enum PSRAxis
{
	AXIX_X,
	AXIX_Y,
	AXIX_Z,
}
