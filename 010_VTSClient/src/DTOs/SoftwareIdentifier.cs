/*
 * Named software identifiers with fixed integer values from one to seven.
 */
namespace VTS.Client.DTOs
{
    public enum SoftwareIdentifier
	{
		cipeinet = 1,
		cipcmd = 2,
		MivoNoUpdater2 = 3,
		cipwin32 = 4,
		cipserver = 5,
		mivonoeiserver = 6,
		britetec_wrapper = 7
	}
}
