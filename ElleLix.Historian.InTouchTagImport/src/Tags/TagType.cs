/*
 * Record kinds are numbered 0 to 15, with Unknown at 0 as the default. Unhandled and
 * DontWriteToConfig are the last two values, 14 and 15.
 */
namespace ElleLix.Historian.InTouchTagImport.Tags
{
	internal enum TagType
	{
		Unknown = 0,
		IntgDDEIOInfo = 1,
		RealDDEIOInfo = 2,
		IntgVarInfo = 3,
		RealVarInfo = 4,
		DiscDDEIOInfo = 5,
		DiscVarInfo = 6,
		StrgDDEIOInfo = 7,
		StrgInfo = 8,
		IntgConstInfo = 9, 
		RealConstInfo = 10,
		DiscConstInfo = 11,
		AlmGrpInfo = 12,
		HistInfo = 13,
		Unhandled = 14,
		DontWriteToConfig = 15
	}
}
