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

		public Field GetFieldById(int fieldId)
		{
			return GetField(fieldId);
		}

		/// <summary>The user fields (FieldContentType Users) of that type; of every type for FieldType.All.</summary>
		public FieldCollection GetUserFields(int siteId, FieldType fieldType)
		{
			return Db.QueryInto<FieldCollection, Field>("SELECT * FROM Field WHERE FieldContentType = @users AND (@all = 1 OR FieldType = @type) ORDER BY Id",
				"@users", ContentType.Users, "@all", fieldType == FieldType.All, "@type", fieldType);
		}

		/// <summary>The mappings whose chosen prerequisite option turns on the destination field's subscriptions, by destination field.</summary>
		public FieldToFieldCollection GetFieldToFieldMappingByDestinationField(int fieldId)
		{
			return Db.QueryInto<FieldToFieldCollection, FieldToField>("SELECT * FROM FieldToField WHERE DestinationFieldId = @id ORDER BY Id", "@id", fieldId);
		}

		public FieldToFieldCollection GetFieldToFieldMappingByPrerequisiteField(int fieldId)
		{
			return Db.QueryInto<FieldToFieldCollection, FieldToField>("SELECT * FROM FieldToField WHERE PrerequisiteFieldId = @id ORDER BY Id", "@id", fieldId);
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
