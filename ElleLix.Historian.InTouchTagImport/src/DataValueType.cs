/*
 * Names value kinds with explicit, non-sequential numeric codes, so a raw number converts to a
 * named member only when it matches one exactly. Unknown is 0, which is also the value of any
 * unset field of this type.
 */
using System;

namespace ElleLix.Historian.InTouchTagImport
{
	public enum DataValueType
	{
		Unknown = 0,
		UChar = 8,
		Guid = 0x10,
		FileTime = 24,
		Variant = 0x20,
		UInt16Variant = 40,
		WideStringVariant = 0x30,
		UInt40 = 0x38,
		Byte = 120,
		Char = 2,
		Int16 = 0x29,
		UInt16 = 9,
		Int32 = 0x31,
		UInt32 = 0x11,
		Float = 1,
		Double = 0x21,
		Int64 = 0x19,
		UInt64 = 0x39,
		String8 = 15,
		String16 = 0x17,
		String24 = 0x1F,
		String32 = 0x27,
		String48 = 0x2F,
		String64 = 0x37,
		String128 = 0x3F,
		String = 3,
		WideString8 = 0x4F,
		WideString16 = 0x57,
		WideString24 = 0x5F,
		WideString32 = 0x67,
		WideString48 = 0x6F,
		WideString64 = 0x77,
		WideString128 = 0x7F,
		WideString = 0x43,
		Event = 4,
		Struct = 5
	}
}
