using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class FieldService
	{
		public Field GetField(int fieldId)
		{
			return Db.Single<Field>("SELECT * FROM Field WHERE Id = @id", "@id", fieldId);
		}

		/// <summary>The custom user fields: those of no predefined id that hold user data (FieldContentType Users).</summary>
		public FieldCollection GetCustomUserFields(int siteId)
		{
			return Db.QueryInto<FieldCollection, Field>("SELECT * FROM Field WHERE PredefinedFieldId IS NULL AND FieldContentType = @users ORDER BY Id", "@users", ContentType.Users);
		}

		public FieldOption GetFieldOption(int fieldOptionId)
		{
			return Db.Single<FieldOption>("SELECT * FROM FieldOption WHERE Id = @id", "@id", fieldOptionId);
		}

		public FieldOptionCollection GetFieldOptions(int fieldId)
		{
			return Db.QueryInto<FieldOptionCollection, FieldOption>("SELECT * FROM FieldOption WHERE FieldId = @id ORDER BY SortOrder, Id", "@id", fieldId);
		}
	}
}
