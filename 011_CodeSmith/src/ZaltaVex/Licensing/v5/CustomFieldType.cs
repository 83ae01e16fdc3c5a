/*
 * Values run 0 to 2, then 4, 5 and 0x10 (16); no member has value 3.
 */
namespace ZaltaVex.Licensing.v5
{
	internal enum CustomFieldType
	{
		Text,
		MultiLine,
		Checkbox,
		Header = 4,
		Password = 5,
		Custom = 0x10,
	}
}
