/*
 * Defines a time entry that can be listed: who did the work, when, and three charged activities
 * (work, mileage and travel). Each activity has a charge-out rate set, a cost rate set and
 * read-only totals that implementers compute. Attributes mark the members that appear as remote
 * field list columns and give each a heading and a .NET format string. RecalcTax is the one method
 * declared here. TaxAmount, Total and TotalGross have no setters, so callers cannot assign tax or
 * totals through this interface.
 */
using System;
namespace Garrora.Interfaces
{
    using Garrora.Remote;
    using Core;
    using Garrora.Data;

    public interface ITimeItem: IItem, IAmAListType
    {
        /// <summary>
        /// Contact and Company are read-only objects, while ContactID and ContactCompanyID below
        /// are the settable ids.
        /// </summary>
        TContact Contact { get; }
        TCompany Company { get; }

        /// <summary>
        /// The heading "Engineer" labels the contact's name column in remote lists.
        /// </summary>
        [RemoteFieldListDefinition( "Engineer" )]
        string ContactName { get; }

        int ContactID { get; set; }

        int ContactCompanyID { get; set; }

        int TaxCodeID { get; set; }

        /// <summary>
        /// The format "#0.00" always shows at least one whole digit and exactly two decimals, so
        /// 3.5 prints as 3.50 and 0.257 prints as 0.26.
        /// </summary>
        [RemoteFieldListDefinition( "Total", "#0.00", RemoteFieldListSpecialDataType.NONE, -1, false, true, new eMinorFlavour[] { eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice } )]
        decimal Total { get; }

        [RemoteFieldListDefinition( "Tax", "#0.00", RemoteFieldListSpecialDataType.NONE, -1, false, true, new eMinorFlavour[] { eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice } )]
        decimal TaxAmount { get; }

        [RemoteFieldListDefinition("Total (Gross)", "#0.00", RemoteFieldListSpecialDataType.NONE, -1, false, true, new eMinorFlavour[] { eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice } )]
        decimal TotalGross { get; }

        decimal Markup { get; set; }

        void RecalcTax( );
        
        [RemoteFieldListDefinition( "Total (Cost)", "#0.00", RemoteFieldListSpecialDataType.NONE, -1, false, true, new eMinorFlavour[] { eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice } )]
        decimal CostTotal { get; }

        /// <summary>
        /// Prints the day first, then the month, each as two digits, followed by a four-digit year.
        /// </summary>
        [RemoteFieldListDefinition( "Date", "dd/MM/yyyy" )]
        DateTime ItemDate { get; set; }

        /// <summary>
        /// "HH:mm" uses a 24-hour clock, so half past two in the afternoon prints as 14:30.
        /// </summary>
        [RemoteFieldListDefinition( "Start", "HH:mm" )]
        DateTime StartTime { get; set; }

        [RemoteFieldListDefinition( "End", "HH:mm" )]
        DateTime EndTime { get; set; }

        /// <summary>
        /// Hours exist here as a settable decimal and below as a read-only DateTime; only the
        /// decimal form is a list column.
        /// </summary>
        [RemoteFieldListDefinition( "Hrs", "#0.00" )]
        decimal HoursDurationDecimal { get; set; }

        DateTime HoursDurationDateTime { get; }

        /// <summary>
        /// The charge-out set is FirstX with its FirstXRate and an AsHours form, a plain Rate, and
        /// a Description; the cost set below has the same shape.
        /// </summary>
        decimal ChargeOutRate_FirstX { get; set; }

        DateTime ChargeOutRate_FirstXAsHours { get; set; }

        decimal ChargeOutRate_FirstXRate { get; set; }

        decimal ChargeOutRate_Rate { get; set; }

        /// <summary>
        /// The work totals also carry GarroraReportOptions with the Money display format.
        /// </summary>
        [GarroraReportOptions( true, false, "Work Total", GarroraReportOptions.eDisplayFormat.Money )]
        [RemoteFieldListDefinition( "Work Total", "#0.00", RemoteFieldListSpecialDataType.NONE, -1, false, true, new eMinorFlavour[] { eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice } )]
        decimal WorkTotal { get; }

        string ChargeOutRate_Description { get; set; }

        decimal CostRate_FirstX { get; set; }

        DateTime CostRate_FirstXAsHours { get; set; }

        decimal CostRate_FirstXRate { get; set; }

        decimal CostRate_Rate { get; set; }

        [GarroraReportOptions( true, false, "Work Total (cost)", GarroraReportOptions.eDisplayFormat.Money )]
        [RemoteFieldListDefinition( "Work Total (Cost)", "#0.00", RemoteFieldListSpecialDataType.NONE, -1, false, true, new eMinorFlavour[] { eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice } )]
        decimal WorkCostTotal { get; }

        string CostRate_Description { get; set; }

        [RemoteFieldListDefinition( "Mileage", "#0.00" )]
        decimal Mileage { get; set; }

        /// <summary>
        /// The mileage rate sets have no FirstXAsHours member, unlike the work and travel sets.
        /// </summary>
        decimal MileageChargeOutRate_FirstX { get; set; }

        decimal MileageChargeOutRate_FirstXRate { get; set; }

        decimal MileageChargeOutRate_Rate { get; set; }

        /// <summary>
        /// MileageTotal and TravelTotal carry no remote list attribute, unlike their matching cost
        /// totals.
        /// </summary>
        decimal MileageTotal { get; }

        string MileageChargeOutRate_Description { get; set; }

        decimal MileageCostRate_FirstX { get; set; }

        decimal MileageCostRate_FirstXRate { get; set; }

        decimal MileageCostRate_Rate { get; set; }

        [RemoteFieldListDefinition( "Mileage Total (Cost)", "#0.00", RemoteFieldListSpecialDataType.NONE, -1, false, true, new eMinorFlavour[] { eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice } )]
        decimal MileageCostTotal { get; }

        string MileageCostRate_Description { get; set; }

        /// <summary>
        /// Travel time has a DateTime form and a decimal form, like hours, but here both forms are
        /// settable.
        /// </summary>
        DateTime TravelTimeDateTime { get; set; }

        [RemoteFieldListDefinition( "Travel", "#0.00" )]
        decimal TravelTimeDecimal { get; set; }

        bool TravelAtWorkRates { get; set; }

        decimal TravelChargeOutRate_FirstX { get; set; }

        DateTime TravelChargeOutRate_FirstXAsHours { get; set; }
        
        decimal TravelChargeOutRate_FirstXRate { get; set; }

        decimal TravelChargeOutRate_Rate { get; set; }

        decimal TravelTotal { get; }

        string TravelChargeOutRate_Description { get; set; }

        decimal TravelCostRate_FirstX { get; set; }

        DateTime TravelCostRate_FirstXAsHours { get; set; }

        decimal TravelCostRate_FirstXRate { get; set; }

        decimal TravelCostRate_Rate { get; set; }

        [RemoteFieldListDefinition( "Travel Cost Total", "#0.00", RemoteFieldListSpecialDataType.NONE, -1, false, true, new eMinorFlavour[] { eMinorFlavour.Customer }, new TConst.ePriv[] { TConst.ePriv.GarroraRemote2ShowMaterialPrice } )]
        decimal TravelCostTotal { get; }

        string TravelCostRate_Description { get; set; }

        int ParentID { get; set; }

        eItemType ItemType { get; set; }

        /// <summary>
        /// The outward and return legs each have their own start, end and date.
        /// </summary>
        DateTime OutwardTravelStartTime { get; set; }

        DateTime OutwardTravelEndTime { get; set; }

        DateTime ReturnTravelStartTime { get; set; }

        DateTime ReturnTravelEndTime { get; set; }

        DateTime OutwardTravelDate { get; set; }

        DateTime ReturnTravelDate { get; set; }
    }
}
