/*
 * Supplies a fixed catalogue of refrigerant types as a BindingList, so it can be bound straight to
 * UI controls and raises list-change notifications. The constructor adds every entry. Each entry
 * carries an ID, a description, a GWP figure and a display colour. FGasRefrigerentTypeItem stores
 * these values with private setters, so an entry cannot be altered after it is built. Its
 * constructor scales the GWP argument by 1000 before storing it.
 */
using System.ComponentModel;
using System.Drawing;

namespace Garrora.FGas
    {
    public class FGasRefrigerent : BindingList<FGasRefrigerentTypeItem>
        {


        /// <summary>
        /// Items appear in insertion order, which is the order bound controls show. IDs 1 to 28 are
        /// listed with GWP falling steadily from 22.8 to 0.124. IDs are not checked for uniqueness,
        /// so it rests entirely on these literal values.
        /// </summary>
        public FGasRefrigerent()
            {

            // Many entries share Color.FromArgb(153, 154, 155), so colour alone does not tell
            // types apart.
            this.Add( new FGasRefrigerentTypeItem( 1, "SF6", 22.8m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 2, "HFC 23", 14.8m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 3, "HFC 508B", 13.396m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 4, "HFC 143a", 4.47m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 5, "HFC 507A", 3.985m, Color.FromArgb( 65, 161, 170 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 6, "HFC 404A", 3.922m, Color.FromArgb( 14, 56, 78 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 7, "HFC 428A", 3.607m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 8, "HFC 125", 3.500m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 9, "HFC 434A", 3.245m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 10, "HFC 227ea", 3.220m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 11, "HFC 422A", 3.143m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 12, "HFC 422D", 2.729m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 13, "HFC 417A", 2.346m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 14, "HFC 423A", 2.280m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 15, "HFC 438A", 2.264m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 16, "HFC 427A", 2.138m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 17, "HFC 407A", 2.107m, Color.FromArgb( 73, 171, 35 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 18, "HFC 410A", 2.088m, Color.FromArgb( 133, 79, 43 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 19, "HFC 442A", 1.888m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 20, "HFC 407F", 1.825m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 21, "HFC 437A", 1.805m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 22, "HFC 407C", 1.774m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 23, "HFC 426A", 1.508m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 24, "HFC 134a", 1.430m, Color.FromArgb( 94, 150, 203 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 25, "HFC 245fa", 1.030m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 26, "HFC 65mfc", 0.794m, Color.FromArgb( 153, 154, 155 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 27, "HFC 32", 0.675m, Color.FromArgb( 188, 42, 17 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 28, "HFC 152a", 0.124m, Color.FromArgb( 188, 42, 17 ) ) );
            // Entries from ID 100 on are appended after the descending run. Past this point the
            // list is no longer in GWP order; for example 2.440 follows 0.124.
            this.Add( new FGasRefrigerentTypeItem( 100, "HFC 424A", 2.440m, Color.FromArgb( 0, 0, 0 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 101, "HFC 448A", 1.387m, Color.FromArgb( 0, 108, 183 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 102, "HFC 449A", 1.397m, Color.FromArgb( 67, 114, 136 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 103, "HFC 450A", 0.605m, Color.FromArgb( 57, 85, 117 ) ) );
            this.Add( new FGasRefrigerentTypeItem( 104, "HFC 452A", 2.141m, Color.FromArgb( 86, 93, 163 ) ) );

            }



        }

    /// <summary>
    /// One catalogue entry, whose values are fixed once the constructor has run.
    /// </summary>
    public class FGasRefrigerentTypeItem
        {
        public int ID
            {
            get;
            private set;
            }

        public string Description
            {
            get;
            private set;
            }

        public decimal GWP
            {
            get;
            private set;
            }

        public Color Colour
            {
            get;
            private set;
            }

        public FGasRefrigerentTypeItem( int ID, string description, decimal gwp, Color colour ) {
            this.ID = ID;
            // The argument is given in thousands and stored scaled up. Decimal keeps the
            // argument's scale, so 1.430m becomes 1430.000m and 22.8m becomes 22800.0m. Default
            // formatting will show those trailing decimals.
            this.GWP = gwp * 1000;
            this.Description = description;
            this.Colour = colour;
            }


        }
    }
