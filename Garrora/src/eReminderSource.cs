/*
 * Sources a reminder can come from, each numbered explicitly from Unknown 0 to
 * ServerActivationModel 21.
 */
using Garrora;
using Garrora.Data;
using Garrora.Components;


namespace Garrora
{
	public enum eReminderSource
	{

		Unknown = 0,
		Diary = 1,
		Project = 2,
		Call = 3,
		Internal = 4,
		Tool = 5,
		/// <summary>
		/// Tools, refrigerant systems and qualification items each have several sources, one for
		/// each kind of date they hold.
		/// </summary>
		ToolNextService = 6,
		ToolNextCalibration = 7,
		Vehicle = 8,
		Contract = 9,
		ContractVisit = 10,
		Equipment = 11,
		RefrigerantSystem = 12,
		RefrigerantSystemLeakTest = 13,
		QualificationItemValidPeriod = 14,
		QualificationItemTrainingDue = 15,
		QualificationItemTrainingActualDate = 16,
        Cylinder = 17,
        RecurringInvoice = 18,
		Certificate = 19,
		Ticket = 20,
		// Reminders the vendor's server sends about this copy (warranty, subscription).
		ServerActivationModel = 21
	}


}
