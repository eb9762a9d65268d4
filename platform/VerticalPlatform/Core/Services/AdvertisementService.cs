using System;
using VerticalPlatform.Core.Data;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services
{
	public class AdvertisementService
	{
		public AdvertisementType GetAdvertisementType(int advertisementTypeId)
		{
			return Db.Single<AdvertisementType>("SELECT * FROM AdvertisementType WHERE Id = @id", "@id", advertisementTypeId);
		}

		/// <summary>One of the enabled advertisements of the type, picked at random, with its URL; null when there is none.</summary>
		public AdvertisementInformation GetRandomAdvertisement(int advertisementTypeId)
		{
			object id = Db.Scalar("SELECT Id FROM Advertisement WHERE AdvertisementTypeId = @t AND Enabled = 1 ORDER BY RANDOM() LIMIT 1", "@t", advertisementTypeId);
			return id == null ? null : new AdvertisementInformation
			{
				AdvertisementId = Convert.ToInt32(id),
				AdUrl = Db.Single<Url>("SELECT u.* FROM Url u JOIN Advertisement a ON a.UrlId = u.Id WHERE a.Id = @id", "@id", id)
			};
		}
	}
}
