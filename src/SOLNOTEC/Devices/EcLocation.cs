/*
 * Describes one Environment Canada weather location as a weather device. The constructor fixes its
 * identity, Celsius readings, kPa pressure and every capability flag it sets, and leaves it
 * unavailable until a caller changes that. StationName holds a separate station label that starts
 * empty.
 */
using System;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
    public class EcLocation : SOLNOTECWeatherDevice
    {
        private string station = string.Empty;

        public EcLocation(string id, string name)
        {
            ID = id;
            Name = name;
            Manufacturer = "Environment Canada";
            Model = "Weather Network";
            isCelsius = true;
            isAvailable = false;
            pressureUnits = "kPa";
            hasTemperature = true;
            hasHumidity = true;
            hasPressure = true;
            hasWind = true;
            hasForecast = true;
            hasAlerts = true;
        }

        public string StationName
        {
            get
            {
                return station;
            }
            set
            {
                station = value;
            }
        }
    }
}
