/*
 * Wraps Xamarin.Essentials Geolocation and Geocoding, turning each Location into LocationData and
 * passing null through when nothing is found. Reading the device position first requires the
 * when-in-use location permission; address lookups do not.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// The device's position and address lookups, as LocationData.
    /// </summary>
    public static class LocationService
    {
        public static async Task<LocationData> GetLastKnownLocation()
        {
            await PermissionService.Require<LocationWhenInUse>();
            // The last known location can be null when the device has no cached fix; ToData then
            // returns null.
            return ToData(await Geolocation.GetLastKnownLocationAsync());
        }

        public static async Task<LocationData> GetCurrentLocation()
        {
            await PermissionService.Require<LocationWhenInUse>();
            return ToData(await Geolocation.GetLocationAsync());
        }

        public static async Task<LocationData> TryParseAddress(string address)
        {
            // Returns the first match, or null when the address matches nothing.
            return (await TryParseAllAddresses(address)).FirstOrDefault();
        }

        public static async Task<IEnumerable<LocationData>> TryParseAllAddresses(string address)
        {
            var locations = await Geocoding.GetLocationsAsync(address);
            // A null geocoding result becomes an empty list. The results are materialised once, so
            // enumerating them does not repeat the lookup.
            return (locations ?? Enumerable.Empty<Location>()).Select(ToData).ToList();
        }

        /// <summary>
        /// In kilometres.
        /// </summary>
        public static double CalculateDistance(Location start, Location end)
        {
            return Location.CalculateDistance(start, end, DistanceUnits.Kilometers);
        }

        private static LocationData ToData(Location location)
        {
            return location == null ? null : new LocationData(location.Longitude, location.Latitude);
        }
    }
}
