using System.Collections.Generic;
using System.Linq;

namespace Garrora.Data_Classes.DBModels
{
    /// <summary>
    /// This is designed to be a display list of products for a mobile device. 
    /// This returns a product and if it has one, its location. E.g. A ELLATRA Certificate has a location "Office"
    /// This value is not stored on the product itself, but is connected via ProductLocationLink
    /// So query will retrieve ProductLocation on an individual product basis so we can see that a product not only needs restocking, but where it should go.
    /// </summary>
    public class MProductsWithLocation : MBase
    {
        //Product
        public int ProductID { get; set; }
        public string Description { get; set; }
        public string ProductCategory { get; set; }
        public string ProductType { get; set; }
        public string ProductCode { get; set; }

        //Location
        public string LocationDescription { get; set; }

        //Location As Vehicle
        public string VehicleRegistration { get; set; }
        public int VehicleID { get; set; }

        //Location As Contact
        public int ContactID { get; set; }
        public string ContactName { get; set; }     // User's Name may not always match the Vehicle's Registration (some engineers are not assigned vehicles)

        public static List<MProductsWithLocation> GetList()
        {
            string v;
            v = "select P.ID as ProductID, p.Description, C.Description as ProductCategory, P.ProductCode, P.ProductType, PL.Description as LocationDescription, " +
                "V.Registration as VehicleRegistration, V.ID as VehicleID, V.ContactID, ISNULL(Con.FirstName + ' ', '') + ISNULL(Con.Surname + ' ', '') as ContactName " +
                "from Product as P " +
                "left join Classification as C on C.ID = P.ProductCategoryID " +
                "left join ProductLocationLink as PLL on PLL.ProductID = P.ID " +
                "left join ProductLocation as PL on PL.ID = PLL.ProductLocationID " +
                "left join Vehicle as V on V.ID = PL.ForeignID and PL.ForeignTable = '[Vehicle]' " +
                "left join Contact as Con on Con.ID = V.ContactID " +
                "where 1=1 {!dad}";
            MDBGetter<MProductsWithLocation> g = new MDBGetter<MProductsWithLocation>();
            string q = Garrora.Data.Sql.Format(v, true, "p");
            return g.GetList(q);
        }

        public static List<MProductsWithLocation_Grouped> Group(List<MProductsWithLocation> products)
        {
            List<MProductsWithLocation_Grouped> grouped =
                new List<MProductsWithLocation_Grouped>();

            foreach (var g in from p in products group p by p.ProductID)
            {
                MProductsWithLocation_Grouped p2 =
                    new MProductsWithLocation_Grouped(g.ToList());
                grouped.Add(p2);
            }
            return grouped;
        }
    }

    /// <summary>
    /// This is a rollup of MProductsWithLocation, to group by product.
    /// </summary>
    public class MProductsWithLocation_Grouped
    {
        #region items
        List<MProductsWithLocation> Products;
        #endregion
        #region values
        public int ProductID
        {
            get
            {
                return Products[0].ProductID;
            }
        }
        public string Description
        {
            get
            {
                return Products[0].Description;
            }
        }
        public string ProductCategory
        {
            get
            {
                return Products[0].ProductCategory;
            }
        }
        public string ProductType
        {
            get
            {
                return Products[0].ProductType;
            }
        }
        public string ProductCode
        {
            get
            {
                return Products[0].ProductCode;
            }
        }
        public string LocationDescriptions
        {
            get
            {
                return string.Join(
                    ", ",
                    Products.FindAll(
                        p => !string.IsNullOrEmpty(p.LocationDescription)
                    ).Select(
                        p => p.LocationDescription
                    )
                );
            }
        }
        public string VehicleRegistrations
        {
            get
            {
                return string.Join(
                    ", ",
                    Products.FindAll(
                        p => !string.IsNullOrEmpty(p.VehicleRegistration)
                    ).Select(
                        p => p.VehicleRegistration
                    )
                );
            }
        }
        public string VehicleIDs
        {
            get
            {
                return string.Join(
                    ", ",
                    Products.FindAll(
                        p => p.VehicleID > 0
                    ).Select(
                        p => p.VehicleID
                    )
                );
            }
        }
        public int[] ContactIDs
        {
            get
            {
                return Products.FindAll(
                        p => p.ContactID > 0
                    ).Select(
                        p => p.ContactID
                    ).ToArray();
            }
        }
        public string Contacts
        {
            get
            {
                return string.Join(
                    ", ",
                    Products.FindAll(
                        p => !string.IsNullOrEmpty(p.ContactName)
                    ).Select(
                        p => p.ContactName
                    )
                );
            }
        }
        #endregion
        #region construction
        public MProductsWithLocation_Grouped(List<MProductsWithLocation> products)
        {
            Products = products;
        }
        #endregion
    }
}
