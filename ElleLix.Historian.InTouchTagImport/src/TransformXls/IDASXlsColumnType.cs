/*
 * Values count up implicitly from TagName at 0, so Description is 1 and MessageOn is 33.
 * UserPrivate is set apart at -1, below that run. Inserting or reordering a member renumbers every
 * member after it.
 */
using NPOI.XSSF.UserModel;

namespace ElleLix.Historian.InTouchTagImport.TransformXls
{
	internal enum IDASXlsColumnType
	{
		UserPrivate = -1,
		TagName = 0,
		Description,
		TagType,
		EngineeringUnit,
		MinEU,
		MaxEU,
		ComputerName,
		ApplicationName,
		TopicName,
		ItemName,
		StorageRateSecs,
		StorageType,
		RolloverValue,
		Interpolation,
		DeadbandType,
		ValueDeadband,
		TimeDeadbandMSecs,
		RateDeadband,
		ServerTimeStamp,
		LateData,
		TimeOutMSecs,
		PublisherBufferMemory,
		PublisherLatePackets,
		PublisherStoreForwardThresholdMB,
		PublisherStoreForwardSecs,
		PublisherStoreForwardPath,
		PublisherProcessingSecs,
		PublisherIdleSecs,
		SuiteLinkTimeSyncSecs,
		SuiteLinkTimeSyncEnabled,
		MinRaw,
		MaxRaw,
		MessageOff,
		MessageOn,
	}
}
