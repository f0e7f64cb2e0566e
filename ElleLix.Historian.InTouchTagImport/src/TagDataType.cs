/*
 * Values count up from int2 at 0, so inserting a member renumbers every later one. Each
 * Description holds the lowercase text name, such as "double" for Double.
 */
using System;
using System.ComponentModel;

namespace ElleLix.Historian.InTouchTagImport
{
	public enum TagDataType
	{
		[Description("int2")] 	int2 = 0,
		[Description("uint2")] 	uint2,
		[Description("int4")] 		int4,
		[Description("uint4")] 	uint4,
		[Description("double")] 	Double,
		[Description("float")] 	Float,
		[Description("boolean")] 	boolean,
		[Description("string")] 	String,
		[Description("asciistring")] asciistring
	}
}
