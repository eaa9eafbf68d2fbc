/*
 * Data block tags 0 to 7, each written out, so reordering members changes no value.
 */
namespace Parametrics.EDID;

public enum CEA_ExtensionBlock_DataBlockType {
	Reserved = 0,
	Audio = 1,
	Video = 2,
	VendorSpecific = 3,
	SpeakerAllocation = 4,
	VESADisplayTransferCaracteristic = 5,
	Reserved2 = 6,
	UseExtendedTag = 7,
}
