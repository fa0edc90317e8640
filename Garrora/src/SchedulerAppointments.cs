/*
 * Declares the appointment types: an abstract TAppointment base and one subclass per kind of
 * entry. Every subclass except TEngineerAssignmentHighlight exposes a public DataObject field
 * holding one Garrora.Data record, so code that receives a TAppointment can test its concrete type
 * to reach the matching record.
 */
using Core;
using Garrora.Data;
using System.Windows.Forms;

namespace Garrora
{
    public abstract class TAppointment
    {
        /// <summary>
        /// The protected constructor lets only subclasses create instances.
        /// </summary>
        protected TAppointment() { /* abstact class */}
    }

    public class TDiaryAppointment : TAppointment
    {
        public Garrora.Data.TDiary DataObject;
    }

    public class TStaffVacationAppointment : TAppointment
    {
        public Garrora.Data.TStaffVacation DataObject;
    }

    public class TStaffAbsentAppointment : TAppointment
    {
        public Garrora.Data.TStaffAbsent DataObject;
    }

    public class TJobEngineerAppointment : TAppointment
    {
        public Garrora.Data.TEngineerPlanning DataObject;
    }

    public class TTaskAppointment : TAppointment
    {
        public Garrora.Data.TTask DataObject;
    }

    public class TJobAppointment : TAppointment
    {
        public Garrora.Data.TJob DataObject;
    }

    /// <summary>
    /// Adds no fields, so an instance carries nothing beyond its type.
    /// </summary>
    public class TEngineerAssignmentHighlight : TAppointment
    {
    }

    public class TCallAppointment : TAppointment
    {
        public Garrora.Data.TCall DataObject;
    }

    public class TContractVisitAppointment : TAppointment
    {
        public Garrora.Data.TContractVisit DataObject;
    }

    public class TContractVisitNotCreatedAppointment : TAppointment
    {
        public Garrora.Data.TRecurringItem DataObject;
    }

    public class TStaffBirthdayAppointment : TAppointment
    {
        public Garrora.Data.TStaff DataObject;
    }
}
