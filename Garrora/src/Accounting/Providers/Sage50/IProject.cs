using System;

namespace Garrora.Accounting.Providers.Sage50
{
    /// <summary>
    /// Plain holder for one project as read from the accounting package. Value-type fields default
    /// to zero or DateTime.MinValue when not set, so a zero amount or minimum date can mean the
    /// field was never filled rather than a real value. The billed, cost and profit figures are
    /// documented as read only in the package, yet here every property has a public setter, so
    /// nothing in this class keeps them consistent with each other.
    /// </summary>
    public class SageProject
    {
        /// <summary>
        /// Sage(1107317785)  The first line of the address.
        /// </summary>
        public string Address1 { get; set; }
        /// <summary>
        /// Sage(1107317786)  The second line of the address.
        /// </summary>
        public string Address2 { get; set; }
        /// <summary>
        /// Sage(1107317787)  The third line of the address.
        /// </summary>
        public string Address3 { get; set; }
        /// <summary>
        /// Sage(1107317788)  The fourth line of the address.
        /// </summary>
        public string Address4 { get; set; }
        /// <summary>
        /// Sage(1107317789)  The fifth line of the address.
        /// </summary>
        public string Address5 { get; set; }
        /// <summary>
        /// Sage(770668619)  A general field for user to enter their own identifying information.
        /// </summary>
        public string Analysis1 { get; set; }
        /// <summary>
        /// Sage(787445838)  A general field for user to enter their own identifying information.
        /// </summary>
        public string Analysis2 { get; set; }
        /// <summary>
        /// Sage(804223057)  A general field for user to enter their own identifying information.
        /// </summary>
        public string Analysis3 { get; set; }
        /// <summary>
        /// Sage(2068052826)  The net value for what has been previously billed: This field is read only.
        /// </summary>
        public double BilledNet { get; set; }
        /// <summary>
        /// Sage(2034498588)  The VAT value for what has been previously billed: This field is read only.
        /// </summary>
        public double BilledVAT { get; set; }
        /// <summary>
        /// Sage(-1403994836)  The value of any purchase order line components held against the project currency
        /// </summary>
        public double CommittedCost { get; set; }
        /// <summary>
        /// Sage(1107317776)  The name of a contact at the project address.
        /// </summary>
        public string Contact { get; set; }
        /// <summary>
        /// Sage(1107317779)  The country of the project address.
        /// </summary>
        public string Country { get; set; }
        /// <summary>
        /// Sage(1981363612)  A reference supplied by the customer
        /// </summary>
        public string CustomerReference { get; set; }
        /// <summary>
        /// Sage(1107317775)  A free text description of the job.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Sage(1107317781)  The email address of a contact at the project address.
        /// </summary>
        public string EMail { get; set; }
        /// <summary>
        /// Sage(1107317773)  The date the project's expected to end.
        /// </summary>
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Sage(1107317782)  The fax number of a contact at the project address.
        /// </summary>
        public string Fax { get; set; }
        /// <summary>
        /// Sage(380722108)  This field is read only.
        /// </summary>
        public DateTime LastBilledDate { get; set; }
        /// <summary>
        /// Sage(-678847208)  This field is read only.
        /// </summary>
        public DateTime LastCostDate { get; set; }
        /// <summary>
        /// Sage(1107317784)  The customer name associated with the job.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Sage(-1017709013)  Any order reference provided by the customer
        /// </summary>
        public string OrderNumber { get; set; }
        /// <summary>
        /// Sage(-1760750080)  The net value which hasn't yet been allocated to a sales order line for billing.
        /// </summary>
        public double OutstandingToBill { get; set; }
        /// <summary>
        /// Sage(1107317790)  The value of the order for this job.
        /// </summary>
        public double PriceQuoted { get; set; }
        /// <summary>
        /// Sage(1809458905)  This field is read only.
        /// </summary>
        public double ProfitToDate { get; set; }
        /// <summary>
        /// Sage(1107317794)  The unique id of a project.
        /// </summary>
        public int ProjectID { get; set; }
        /// <summary>
        /// Sage(1107317777)  The reference number for this project.
        /// </summary>
        public string Reference { get; set; }
        /// <summary>
        /// Sage(1107317772)  The date the project's expected to start.
        /// </summary>
        public DateTime StartDate { get; set; }
        /// <summary>
        /// Sage(1943225104)  The current status of the project
        /// </summary>
        public SageProjectStatus Status { get; set; }
        /// <summary>
        /// Sage(-1667501669)  The telephone number of a contact at the project address.
        /// </summary>
        public string Telehpone { get; set; }
        /// <summary>
        /// Sage(1861620947)  The total net value of all invoices associated to this project.
        /// </summary>
        public double TotalBilled { get; set; }
        /// <summary>
        /// Sage(447104990)  On Account Projects only - the total value of the committed cost.
        /// </summary>
        public double TotalBudget { get; set; }
        /// <summary>
        /// Sage(-1988607706)  The value of any timesheets or purchase order lines held against the project in the project currency
        /// </summary>
        public double TotalCost { get; set; }
        /// <summary>
        /// Sage(-719431966)  The variance between the priceQuoted and totalCost fields.
        /// </summary>
        public double Variance { get; set; }

        /// <summary>
        /// Status is created here so that a new project never has a null Status; callers can read
        /// Status.Name or Status.StatusId straight away without a null check. Those inner values
        /// are still empty (null name, zero id) until filled, so a zero StatusId does not by itself
        /// mean a real status was read.
        /// </summary>
        public SageProject()
        {
            // Replacing this with null, or assigning null to Status later, brings back the null
            // case that this line removes.
            Status = new SageProjectStatus();
        }
    }
    /// <summary>
    /// Holds the status attached to a project. It is a separate class rather than a plain string,
    /// so several flags and an id travel together with the name. The bool flags default to false
    /// when not set, which reads the same as a status that is not default, cannot be deleted and
    /// takes no postings, so a false value alone does not show the flag was read.
    /// </summary>
    public class SageProjectStatus
    {
        /// <summary>
        /// Sage(-799851542)  Whether or not the status is default, cannot be deleted and takes precedence
        /// </summary>
        public bool Default { get; set; }
        /// <summary>
        /// Sage(-91543566)  Whether or not the StatusItem can be deleted
        /// </summary>
        public bool Deletion { get; set; }
        /// <summary>
        /// Sage(1856665754)  The name of the status entity description.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Sage(2121971544)  Whether or not allowed to assign same to any transaction
        /// </summary>
        public bool Postings { get; set; }
        /// <summary>
        /// Sage(-1555684471)  Mandatory when adding new StatusItem
        /// </summary>
        public string Reference { get; set; }
        /// <summary>
        /// Sage(1754316734)  The status Item Identity number.
        /// </summary>
        public int StatusId { get; set; }
    }
}
