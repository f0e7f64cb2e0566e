/*
 * Filter choices are numbered 0 to 7. ALLLOGGEDONLY is 0, the default value, and None is last at
 * 7.
 */
namespace ElleLix.Historian.InTouchTagImport
{
	internal enum TagFilter
	{
		ALLLOGGEDONLY = 0,
		ALL = 1,
		PLANTIO = 2,
		PLANTIOLOGGEDONLY = 3,
		MEMORY = 4,
		MEMORYLOGGEDONLY = 5,
		SYSTEM = 6,
		None = 7
	}
}
