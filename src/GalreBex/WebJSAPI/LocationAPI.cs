/*
 * Exposes location services to JavaScript callers. HandleRequest dequeues one member name, builds
 * coordinates from string arguments through CreateLocation where needed, calls LocationService or
 * LocationData, and wraps the result with ToJSResult. Most public methods are thin forwards to
 * LocationService. Coordinates are passed longitude first throughout.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;

namespace GalreBex.WebJSAPI
{
    public class LocationAPI : IJSInvokeable
    {
        public async Task<LocationData> GetLastKnownLocation()
        {
            return await LocationService.GetLastKnownLocation();
        }

        public async Task<LocationData> GetCurrentLocation()
        {
            return await LocationService.GetCurrentLocation();
        }

        public async Task<LocationData> TryParseAddress(string potentialAddress)
        {
            return await LocationService.TryParseAddress(potentialAddress);
        }

        public async Task<IEnumerable<LocationData>> TryParseAllAddresses(string potentialAddress)
        {
            return await LocationService.TryParseAllAddresses(potentialAddress);
        }

        /// <summary>
        /// A null location triggers a fresh current-location read before the address lookup, so the
        /// result describes where the device is now.
        /// </summary>
        public async Task<Placemark> TryGetAddress(LocationData location = null)
        {
            // Gets the current location if a custom one isn't provided
            if (location == null)
            {
                location = await GetCurrentLocation();
            }
            return await location.TryGetAddress();
        }

        public double CalculateDistance(LocationData start, LocationData end)
        {
            // Both LocationData values are converted to Location with explicit casts before the
            // service computes the distance.
            return LocationService.CalculateDistance((Location)start, (Location)end);
        }

        public void OpenMap(double longitude, double latitude)
        {
            LocationData location = new LocationData(longitude, latitude);
            location.OpenInMap();
        }

        public void NavigateTo(double longitude, double latitude)
        {
            LocationData location = new LocationData(longitude, latitude);
            location.NavigateTo();
        }

        /// <summary>
        /// Both strings must be non-empty to be parsed. If either is null or empty, the current
        /// location is used instead, so a lone latitude is ignored. Parsing uses the invariant
        /// culture with NumberStyles.Float: "13.4" and "1.5e1" (15) parse, but "13,4" fails. Any
        /// failure inside try, including the ArgumentException thrown there, surfaces as a
        /// JSException with InvalidCoordinates.
        /// </summary>
        private async Task<LocationData> CreateLocation(string longitude = null, string latitude = null)
        {
            if (!string.IsNullOrEmpty(longitude) && !string.IsNullOrEmpty(latitude))
            {
                try
                {
                    // Text that is no number is refused.
                    if (!double.TryParse(longitude, NumberStyles.Float, CultureInfo.InvariantCulture, out var lo)
                        || !double.TryParse(latitude, NumberStyles.Float, CultureInfo.InvariantCulture, out var la))
                        throw new ArgumentException("Not a position: " + longitude + ", " + latitude);

                    return new LocationData(lo, la);
                }
                catch
                {
                    throw new JSException(ErrorType.InvalidCoordinates);
                }
            }
            else
            {
                return await GetCurrentLocation();
            }
        }

        public async Task<JSResult> HandleRequest(Queue<string> invocationList, NameValueCollection args, MimetraAPI caller = null)
        {
            // Stores final result
            JSResult result = null;

            // Gets invoked function to parse match
            invocationList.TryDequeue(out var invoked);

            switch (invoked)
            {
                case "getLastKnownLocation":
                    var lastKnownLocation = await GetLastKnownLocation();
                    result = lastKnownLocation.ToJSResult();
                    break;
                case "getCurrentLocation":
                    var currentLocation = await GetCurrentLocation();
                    result = currentLocation.ToJSResult();
                    break;
                case "tryParseAddress":
                    var addressLocation = await TryParseAddress(args["address"]);
                    result = addressLocation.ToJSResult();
                    break;
                case "tryParseAllAddresses":
                    var allAddresses = await TryParseAllAddresses(args["address"]);
                    result = allAddresses.ToJSResult();
                    break;
                case "tryGetAddress":
                    // Missing coordinates mean the current position is looked up.
                    var geocodedLocation = await CreateLocation(args["longitude"], args["latitude"]);
                    var placemark = await TryGetAddress(geocodedLocation);
                    result = placemark.ToJSResult();
                    break;
                case "calculateDistance":
                    // Each end is resolved on its own. If both coordinate pairs are missing, two
                    // separate current-location reads are compared.
                    var start = await CreateLocation(args["startLongitude"], args["startLatitude"]);
                    var end = await CreateLocation(args["endLongitude"], args["endLatitude"]);
                    result = LocationService.CalculateDistance((Location)start, (Location)end).ToJSResult();
                    break;
                // openMap and navigateTo return a null result; their only outcome is the call on
                // the LocationData.
                case "openMap":
                    var geoMap = await CreateLocation(args["longitude"], args["latitude"]);
                    geoMap.OpenInMap();
                    break;
                case "navigateTo":
                    var geoNav = await CreateLocation(args["longitude"], args["latitude"]);
                    geoNav.NavigateTo();
                    break;
                // Also reached when the queue was empty and invoked is null.
                default:
                    throw new MissingMemberException("LocationAPI does not contain member: " + invoked);
            }
            return result;
        }
    }
}
