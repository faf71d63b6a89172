/*
 * Declares the thumbnail data service with only an empty constructor.
 */
using SQLite;
using Meldaro.Models.Database;
using Meldaro.Services.Database.Interfaces;

namespace Meldaro.Services.Database
{
	public class ThumbnailDataService : IThumbnailDataService
	{
		public ThumbnailDataService()
		{
		}	
	}
}
