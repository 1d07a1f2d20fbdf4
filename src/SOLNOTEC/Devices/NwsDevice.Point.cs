using System;
using System.Linq;
using System.Net;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
   public partial class NwsDevice
   {
      /// <summary>
      /// Looks up the point: its forecast path, the zones that alerts are asked for, its first
      /// observation station and the Location, named "City, ST". Where the service has no such
      /// point, onLocationNotFound is raised; false then, and when the lookup fails.
      /// </summary>
      private bool pollPoint()
      {
         onConsole?.Invoke($"SOLNOTECNws::pollPoint {point()}");

         var response = mHttp.getJSON<GridPointFeature>($"points/{point()}", 3);
         if (mHttp.Response?.StatusCode == HttpStatusCode.NotFound)
         {
            onLocationNotFound?.Invoke();
            return false;
         }

         if (!validResponse("pollPoint") || (response?.Properties == null))
         {
            return false;
         }

         var properties = response.Properties;
         mForecast = endpointPath(properties.ForecastUrl);

         // A zone id is the last part of the zone's URL, for example KSZ040.
         setZones(String.Join(",", new[] { properties.ForecastZone, properties.County, properties.FireWeatherZone }.Where(e => !String.IsNullOrEmpty(e)).Select(e => e.Substring(e.LastIndexOf('/') + 1))));

         // Without a station list the device keeps its forecast and alerts, with no readings.
         var stations = String.IsNullOrEmpty(properties.ObservationStations) ? null : mHttp.getJSON<StationCollection>(endpointPath(properties.ObservationStations), 3);
         var station = stations?.Features?.FirstOrDefault()?.Properties;
         setStationId(station?.StationIdentifier ?? string.Empty);

         var city = properties.RelativeLocation?.Properties;
         setLocation(new NwsLocation(point(), (city == null) ? point() : $"{city.City}, {city.State}", StationId, station?.Name ?? string.Empty));
         Location.onConsole = onConsole;
         Location.onException = onException;

         onConsole?.Invoke($"SOLNOTECNws::pollPoint {Location.Name}: forecast {mForecast}, zones {Zones}, station {StationId}");

         return true;
      }
   }
}
