/*
 * Describes one National Weather Service forecast point as a weather device, along with an
 * observation station's id and name. Forecast and alert flags are always set, while the
 * current-condition flags depend on whether a station id was supplied. The station values can only
 * be set at construction, because their setters are private.
 */
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
    public class NwsLocation : SOLNOTECWeatherDevice
    {
        private string currentStationId;

        private string currentStationName;

        public NwsLocation(string point, string name, string stationId, string stationName)
        {
            ID = point;
            Name = name;
            SetStationId(stationId);
            SetStationName(stationName);
            Manufacturer = "National Weather Service";
            Model = "api.weather.gov";
            isCelsius = true;
            isAvailable = false;
            pressureUnits = "kPa";
            // An empty station id clears temperature, humidity, pressure and wind. Only the exact
            // empty string does this: a null id is not equal to it, so a null id leaves these
            // flags set.
            hasTemperature = (stationId != string.Empty);
            hasHumidity = (stationId != string.Empty);
            hasPressure = (stationId != string.Empty);
            hasWind = (stationId != string.Empty);
            hasForecast = true;
            hasAlerts = true;
        }

        public string StationId
        {
            get
            {
                return currentStationId;
            }
        }

        private void SetStationId(string value)
        {
            currentStationId = value;
        }

        public string StationName
        {
            get
            {
                return currentStationName;
            }
        }

        private void SetStationName(string value)
        {
            currentStationName = value;
        }
    }
}
