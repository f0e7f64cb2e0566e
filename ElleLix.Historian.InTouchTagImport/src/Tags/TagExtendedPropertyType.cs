/*
 * Values are implicit, starting from String at 0 in declared order, so reordering members changes
 * their numbers.
 */
using System;

namespace ElleLix.Historian.InTouchTagImport.Tags
{
	internal enum TagExtendedPropertyType
	{
		String,
		Int16,
		Int32,
		Int64,
		Double,
		Boolean,
		DateTimeOffset,
		Guid,
		Geography,
		Geometry
	}

}
