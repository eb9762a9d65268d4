/*
 * Declares the lead operations that LeadService implements: an unsaved product lead, storing
 * leads, whether a user submitted a lead, an action's setting, and a site's questionnaire actions.
 */
using System.Collections.Generic;
using VerticalPlatform.Core.Data.Collections;
using VerticalPlatform.Core.Data.CompositeEntities;
using VerticalPlatform.Core.Data.Entities;

namespace VerticalPlatform.Core.Services.Interfaces
{
	public interface ILeadService
	{
		Lead GetProductLead(int siteId, int productId, int leadTypeId, string ip, long ipNumeric, int userId, int vendorId);

		void SaveLeads(LeadCollection leads);

		bool IsLeadSubmitted(int userId, ContentType contentType, int contentId);

		ActionInformation GetActionInformation(Dictionary<ContentType, int> contents, int actionId);

		ActionCollection GetQuestionaireTypeActions(int siteId);
	}
}
