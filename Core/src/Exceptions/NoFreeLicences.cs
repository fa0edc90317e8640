/*
 * Exception for a licence request on a product that could not be met. It carries the product, the
 * attempted, current and available licence counts and a minor flavour as public fields that a
 * catcher can read.
 */
using System;
using System.Runtime.Serialization;


namespace Core.Exceptions
{
  [Serializable]
  public class NoFreeLicences : Exception
  {
    public eProduct Product;
    public int LicensesAttemptedInUse;
    public int LicensesCurrentlyInUse;
    public int LicensesAvailable;
    public eMinorFlavour MinorFlavour;

    /// <summary>
    /// Only this constructor fills the fields. The others leave Product as Desktop, the first enum
    /// member, and every count at zero. MinorFlavour is NotSet when omitted.
    /// </summary>
    public NoFreeLicences(eProduct product,
                          int attempted,
                          int currently,
                          int licensesAvailable,
                          eMinorFlavour minorFlavour = eMinorFlavour.NotSet)
    {
      this.Product                 = product;
      this.LicensesAttemptedInUse = attempted;
      this.LicensesCurrentlyInUse = currently;
      this.LicensesAvailable       = licensesAvailable;
      this.MinorFlavour            = minorFlavour;
    }


    public NoFreeLicences()
    {
    }


    public NoFreeLicences(string message) : base(message)
    {
    }


    public NoFreeLicences(string message, Exception inner) : base(message, inner)
    {
    }


    protected NoFreeLicences(SerializationInfo info, StreamingContext context)
    {
    }


    /// <summary>
    /// The products that we have.
    /// </summary>
    public enum eProduct
    {
      Desktop, Remote, Jobs, Remote2016
    }
  }
}
