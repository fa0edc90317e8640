/*
 * Lists action-list groups; PCNEnum attributes tie most groups to a data type, a display name and
 * an ePCNContext.
 */
using Garrora.Attributes;
using Garrora.Utilities;


namespace Garrora
{
	public enum eActionListGroups
	{
		UNKNOWN,
		[PCNEnum(typeof(Garrora.Data.TJob), "Jobs", ePCNContext.None)]
		JobSheets,
		[PCNEnum(typeof(Garrora.Data.TProject), "Projects", ePCNContext.None)]
		Projects,
		[PCNEnum(typeof(Garrora.Data.TQuote), "Quotes", ePCNContext.None)]
		Quotes,
		/// <summary>
		/// TechIncident and SalesIncident share TIncidentItem and differ only in their display name
		/// and ePCNContext.
		/// </summary>
		[PCNEnum(typeof(Garrora.Data.TIncidentItem), "Tech Incident", ePCNContext.TechIncident)]
		TechIncident,
		[PCNEnum(typeof(Garrora.Data.TIncidentItem), "Sales Enquiry", ePCNContext.SalesEnquiry)]
		SalesIncident,
		[PCNEnum(typeof(Garrora.Data.TServiceIncident), "Service Incident", ePCNContext.None)]
		ServiceIncident,
		[PCNEnum(typeof(Garrora.Data.TRefrigerentSystem), "Refrigerant Systems", ePCNContext.None)]
		RefrigerantSystems,
		/// <summary>
		/// Like UNKNOWN, this member carries no PCNEnum attribute.
		/// </summary>
		EquipmentActionListLink
	}
}
