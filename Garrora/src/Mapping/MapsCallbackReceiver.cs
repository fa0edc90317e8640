/*
 * Receives callbacks over COM: geocoding results are written straight into the matching Address
 * row, and item selections are passed to a delegate the host registers through SetSelectAction.
 * Both geocode callbacks swallow every exception, so a failed write never reaches the caller.
 */
using System;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Garrora.Data;

namespace Garrora.Mapping
{
    [ComVisible(true)]
    public class MapsCallbackReceiver : Interfaces.ILoveGeoCaching
    {
        /// <summary>
        /// Stays null until SetSelectAction is called.
        /// </summary>
        private Action<int, bool> _SelectAction { get;set;}
        public void GeocodeCacheCallback(int addressId, double lat, double lng)
        {
            try 
            {
                // Writes the coordinates and a local-time stamp in yyyy-MM-dd HH:mm:ss format for
                // the given address ID.
                Sql.Execute(Sql.Format("UPDATE Address SET [Lat]='{0}', [Lng]='{1}', [LatLngLastModified]='{2}' WHERE ID={3}", lat.ToString(), lng.ToString(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), addressId));
            }
            catch (Exception)
            { }
        }
        public async Task GeocodeCacheCallbackAsync(int addressId, double lat, double lng)
        {
            try
            {
                // Runs the same update on a thread-pool thread; exceptions from it surface at the
                // await and are swallowed there.
                await Task.Run(() =>
                {
                    Sql.Execute(Sql.Format("UPDATE Address SET [Lat]='{0}', [Lng]='{1}', [LatLngLastModified]='{2}' WHERE ID={3}", lat.ToString(), lng.ToString(), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), addressId));
                });
            }
            catch (Exception)
            { }
        }
        public void SelectCallback(int itemId, bool selected)
        {
            // Does nothing while no select action is set.
            _SelectAction?.Invoke(itemId, selected);
        }
        public void Test()
        {
            return;
        }
        public async Task TestAsync()
        {
        }
        public void TestWithParam(string a)
        {
        }
        public void TestWithParams(string a, string b)
        {
        }

        public async Task TestAsyncParams(string name, double size, bool isSomething)
        {
        }
        public void SetSelectAction(Action<int, bool> selectAction)
        {
            // Replaces any earlier action, so only the last one registered is called.
            _SelectAction = selectAction;
        }
    }
}
