/*
 * Tag kinds run from All at 0, the default, to StringFixed at 8, with Nonexistent set apart at
 * 128.
 */
using System;

namespace ElleLix.Historian.InTouchTagImport.Tags
{
	public enum InSqlTagType
	{
		All = 0,
		Analog = 1,
		Discrete = 2,
		String = 3,
		Complex = 4,
		Event = 5,
		Quality = 6,
		Blob = 7,
		StringFixed = 8,

		Nonexistent = 128
	}
}
