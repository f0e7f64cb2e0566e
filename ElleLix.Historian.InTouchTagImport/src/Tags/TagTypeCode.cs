/*
 * Each member has its own code, running with no gaps from CI_DSC_IN at 0xC9 to CI_INDIRECT_MSG at
 * 0xE2, which covers 26 values. No member is zero, so a default TagTypeCode matches none of them,
 * and a number outside that range has no name.
 */
namespace ElleLix.Historian.InTouchTagImport.Tags
{
	internal enum TagTypeCode
	{
		CI_DSC_IN = 0xC9,
		CI_DSC_OUT = 0xCA,
		CI_INT_IN = 0xCB,
		CI_INT_OUT = 0xCC,
		CI_FLT_IN = 0xCD,
		CI_FLT_OUT = 0xCE,
		CI_MSG_IN = 0xCF,
		CI_MSG_OUT = 0xD0,
		CI_DSC_VAR = 0xD1,
		CI_DSC_CON = 0xD2,
		CI_INT_VAR = 0xD3,
		CI_INT_CON = 0xD4,
		CI_FLT_VAR = 0xD5,
		CI_FLT_CON = 0xD6,
		CI_MSG_VAR = 0xD7,
		CI_MSG_CON = 0xD8,
		CI_ALM_GRP = 0xD9,
		CI_GRP_MASK = 0xDA,
		CI_LOGIC = 0xDB,
		CI_WINDOW = 0xDC,
		CI_DDENODE = 0xDD,
		CI_HIST = 0xDE,
		CI_TAGID = 0xDF,
		CI_INDIRECT_DISC = 0xE0,
		CI_INDIRECT_ANLG = 0xE1,
		CI_INDIRECT_MSG = 0xE2
	}
}
