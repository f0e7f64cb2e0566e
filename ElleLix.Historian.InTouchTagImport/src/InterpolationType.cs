/*
 * Names interpolation codes. SystemDefault and None are set far above the first two.
 */
namespace ElleLix.Historian.InTouchTagImport
{
	public enum InterpolationType
	{
		StairStep = 0,
		Linear = 1,
		SystemDefault = 254,
		None = 255
	}
}
