/*
 * Holds a coordinate pair, longitude first, and converts it to a Xamarin.Essentials Location in
 * order to look up an address or open the map app.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace GalreBex.WebJSAPI
{
    /// <summary>
    /// A place on the map, longitude first.
    /// </summary>
    public class LocationData
    {
        public double Longitude { get; }
        public double Latitude { get; }

        public LocationData(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public static explicit operator Location(LocationData data)
        {
            // Location takes latitude first, so the order is swapped here; LocationData(13.4,
            // 52.5) becomes Location(52.5, 13.4).
            return new Location(data.Latitude, data.Longitude);
        }

        public async Task<Placemark> TryGetAddress()
        {
            // Gives null when geocoding returns null or finds no placemark.
            return (await Geocoding.GetPlacemarksAsync(Latitude, Longitude))?.FirstOrDefault();
        }

        public void OpenInMap()
        {
            Map.OpenAsync((Location)this);
        }

        public void NavigateTo()
        {
            Map.OpenAsync((Location)this, new MapLaunchOptions { NavigationMode = NavigationMode.Driving });
        }
    }
}
