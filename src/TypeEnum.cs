/*
 * One value per layout element kind, paralleling the Type strings the converter's switches handle.
 */
namespace IxriZa
{
	internal enum TypeEnum
	{
		CheckRegion,
		StubRegion,
		Label,
		Box,
		Line,
		SignatureLine,
		Picture,
		PictureField,
		MICRLine,
		SingleText,
		SingleCurrency,
		SingleDate,
		MultiText,
		MultiTextReverse,
		MultiNumeric,
		MultiCurrency,
		MultiDate,
		Overflow
	}
}
