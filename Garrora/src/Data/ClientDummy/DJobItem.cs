/*
 * Client-side placeholder type holding one settable decimal hours duration value.
 */
namespace Garrora.Data.ClientDummy
{
    public class DJobItem : ClientSideDummyBase
    {
        public decimal HoursDurationDecimal { get; set; }
    }
}
