/*
 * Names storage codes. The first four run from 0 to 3, while All is 0x100.
 */
namespace ElleLix.Historian.InTouchTagImport
{
	public enum StorageType
	{
		Disabled = 0,
		Cyclic = 1,
		Delta = 2,
		Forced = 3,
		All = 0x100
	}
}
