// Stand-in for Xamarin.Essentials on this phone: the current activity, permissions (the owner has
// granted them), device information, and location, geocoding and maps. The phone has no position
// fix and no geocoder, so those answer nothing; distances are computed for real. A map opened is
// opened by the system.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; private set; }

        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            // CurrentActivity stays the activity given here, and the bundle is ignored.
            // Xamarin.Essentials instead follows later activities through lifecycle callbacks.
            CurrentActivity = activity;
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

            public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
        }

        public class Camera : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }
        public class CalendarRead : BasePermission { }
        public class CalendarWrite : BasePermission { }
        public class LocationWhenInUse : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => new TPermission().RequestAsync();
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Model and VersionString are fixed values in this stub, where Xamarin.Essentials reads
        /// them from the device.
        /// </summary>
        public static string Model => "Phone";

        public static string VersionString => "10";
    }

    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        /// <summary>
        /// The great-circle distance.
        /// </summary>
        public static double CalculateDistance(Location start, Location end, DistanceUnits units)
        {
            const double earthRadiusKm = 6371.0;
            double lat1 = start.Latitude * Math.PI / 180, lat2 = end.Latitude * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (end.Longitude - start.Longitude) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double km = 2 * earthRadiusKm * Math.Asin(Math.Min(1, Math.Sqrt(a)));
            return units == DistanceUnits.Kilometers ? km : km / 1.609344;
        }
    }

    public class Placemark
    {
        public Location Location { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult<Location>(null);

        public static Task<Location> GetLocationAsync() => Task.FromResult<Location>(null);
    }

    public static class Geocoding
    {
        public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(double latitude, double longitude) => Task.FromResult<IEnumerable<Placemark>>(new Placemark[0]);

        public static Task<IEnumerable<Location>> GetLocationsAsync(string address) => Task.FromResult<IEnumerable<Location>>(new Location[0]);
    }

    public enum NavigationMode
    {
        None,
        Driving
    }

    public class MapLaunchOptions
    {
        public NavigationMode NavigationMode { get; set; }
    }

    public static class Map
    {
        /// <summary>
        /// The system opens the map at the location.
        /// </summary>
        public static Task OpenAsync(Location location, MapLaunchOptions options = null)
        {
            // options is ignored, so NavigationMode.Driving opens the same plain geo: address as
            // no options. Xamarin.Essentials uses the navigation mode when it launches the map.
            Xamarin.Forms.Platform.Android.HeadlessPlatform.OpenUri(new Uri(FormattableString.Invariant($"geo:{location.Latitude},{location.Longitude}")));
            return Task.CompletedTask;
        }
    }
}
