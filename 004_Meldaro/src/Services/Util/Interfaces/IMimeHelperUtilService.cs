/*
 * Maps a file name to a MIME type string, and maps a MIME type or a file name to a MimeCategory.
 */
using Meldaro.Enums;

namespace Meldaro.Services.Util.Interfaces
{
	public interface IMimeHelperUtilService
	{
		string GetMimeType(string fileName);
		MimeCategory MimeTypeToMimeCategory(string mimeType);
		MimeCategory GetMimeCategoryFromFilename(string filename);
	}
}
