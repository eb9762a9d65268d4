/*
 * Reads a single File row by its id through the shared Db helper.
 */
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class FileService
	{
		public File GetFile(int fileId)
		{
			return Db.Single<File>("SELECT * FROM File WHERE Id = @id", "@id", fileId);
		}
	}
}
