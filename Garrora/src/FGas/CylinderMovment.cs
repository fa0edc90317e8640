/*
 * Builds a date-ordered movement log for one cylinder. The constructor loads the cylinder's
 * history records, sorts them by location date, and turns each record into a MovmentItem paired
 * with the record before it. The first record becomes a Setup entry with an empty From. Each later
 * record becomes a LocationChange from the previous record's location to its own. MovementItems is
 * filled once, in the constructor.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.FGas
    {
    public class MovmentItem
        {

        public enum eStatus {
            Setup,
            LocationChange
            }

        public eStatus State { get; set; }
        public string From { get; set; }
        public string To { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Adds a space to the LocationChange name for display; other states use the enum name as
        /// is, so Setup reads "Setup".
        /// </summary>
        public string StateString
            {
            get {
                if ( State == eStatus.LocationChange ) {
                    return "Location Change";
                    }
                return State.ToString();
                }
            }
        }

    public class CylinderMovment
        {
        public int CylinderId { get; set; }

        private List<TCylinderHistory> History { get; set; }
        public List<MovmentItem> MovementItems { get; set; }

        public CylinderMovment( int CylinderID ) {
            this.CylinderId = CylinderID;
            this.Process();
            }

        private void Process() {
            this.History = global::Garrora.Data.TCylinderHistory.GetList( this.CylinderId );

            // Sorts ascending so that each record's list neighbour is the location it moved from.
            // List.Sort is not stable, so records with equal dates may come out in either order.
            this.History.Sort( 
                delegate( TCylinderHistory a, TCylinderHistory b ) {
                    return a.DateOfLocation.CompareTo( b.DateOfLocation );
                    } );

            this.MovementItems = new List<MovmentItem>();

            // For records at A, B and C in date order this yields Setup ("" to A), then A to B,
            // then B to C. An empty history leaves MovementItems empty.
            for (int i=0; i<this.History.Count; i++) {
                if ( i == 0 ) {
                    this.BuildList( this.History[i], null );
                    } else {
                    this.BuildList( this.History[i], this.History[i - 1] );
                    }

                }
            }


        private void BuildList( TCylinderHistory current, TCylinderHistory last ) {
            if ( last == null ) {
                this.MovementItems.Add(
                    new MovmentItem() { Date = current.DateOfLocation, From = "", To = current.Location, State = MovmentItem.eStatus.Setup });
            } else {
                this.MovementItems.Add(
                    new MovmentItem() { Date = current.DateOfLocation, From = last.Location, To = current.Location, State = MovmentItem.eStatus.LocationChange });
                }
            }


        }





    }
