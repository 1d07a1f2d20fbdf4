/*
 * Describes one OpenWeatherMap location as a weather device keyed by its point text. It reports
 * Celsius and kPa with temperature, humidity, pressure, wind, UV, forecast and alert flags set,
 * and starts unavailable.
 */
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
    public class OwmLocation : SOLNOTECWeatherDevice
    {
        public OwmLocation(string point, string name)
        {
            ID = point;
            Name = name;
            Manufacturer = "OpenWeatherMap";
            Model = "OneCall";
            isCelsius = true;
            isAvailable = false;
            pressureUnits = "kPa";
            hasTemperature = true;
            hasHumidity = true;
            hasPressure = true;
            hasWind = true;
            hasUV = true;
            hasForecast = true;
            hasAlerts = true;
        }
    }
}
