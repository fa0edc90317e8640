/*
 * Holds one user's route details (distance, duration and last ping time) and formats them for
 * display, raising PropertyChanged so bound views refresh. The ShowRoute setter saves the choice
 * as a per-user setting keyed by UserID, while SetShowRoute only changes the field. User is loaded
 * from UserID on first read and then cached; User_CACHED has to be reset to false after UserID
 * changes, or the previous user is kept.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Garrora.Data;

namespace Garrora.Mapping
{
    public class RouteInfo : INotifyPropertyChanged
    {
        public bool User_CACHED = false;
        bool _ShowRoute = false;        // Set this directly via SetShowRoute to avoid saving the setting and raising a notification

        public void SetShowRoute(bool show) { _ShowRoute = show; }
        public bool ShowRoute
        {
            get { return _ShowRoute; }
            set
            {
                _ShowRoute = value;
                // The setting name is the start constant with UserID appended, so UserID must be
                // set before ShowRoute is assigned.
                TUserSetting.Write(TConst.GoogleMaps.EngineerGpsUserSetting, TConst.GoogleMaps.ShowRouteUserSettingStart + this.UserID, value, 0);
                OnPropertyChanged("ShowRoute");
            }
        }

        public bool Miles { get; set; }         // When set, DistanceString shows miles instead of km
        public string UserName { get { if (User != null) return User.DisplayName; else return ""; } }
        TUser _User = null;
        public TUser User
        {
            get
            {
                // The lookup runs once: a missing record or a UserID of zero or less leaves User
                // null but still marks it cached, so UserName returns an empty string without
                // retrying.
                if (!this.User_CACHED)
                {
                    _User = null;
                    if (this.UserID > 0)
                        try
                        {
                            _User = new TUser(UserID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (Core.Exceptions.RecordNotFoundException) { }
                    this.User_CACHED = true;

                }
                return _User;
            }
        }
        public int UserID { get; set; }
        public double DistanceKm { get; set; }
        /// <summary>
        /// Converts kilometres to miles rounded to one decimal, e.g. 10 km gives 6.2.
        /// </summary>
        public double DistanceMiles { get { return Math.Round(0.621371192 * this.DistanceKm, 1); } }
        /// <summary>
        /// No space is put before the unit, e.g. "6.2miles", and the km value is not rounded.
        /// </summary>
        public string DistanceString { get { if (Miles) return DistanceMiles.ToString() + "miles"; else return DistanceKm.ToString() + "km"; } }
        public TimeSpan Duration { get; set; }

        public DateTime PingDateTime { get; set; }
        public TimeSpan TimeSincePing
        {
            get
            {
                TimeSpan ret = new TimeSpan();
                DateTime latestPingTime = this.PingDateTime;

                ret = DateTime.Now - latestPingTime;
                // Drops milliseconds so the span holds whole seconds; a PingDateTime later than
                // now gives a negative span.
                ret = new TimeSpan(ret.Days, ret.Hours, ret.Minutes, ret.Seconds, 0);
                return ret;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

   
}
