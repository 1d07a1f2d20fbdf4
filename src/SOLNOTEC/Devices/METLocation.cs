/*
 * Describes one Met Norway forecast point as a weather device whose ID and Name are both the point
 * text. It reports Celsius and kPa, sets UV and forecast among its flags, and starts unavailable.
 */
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.Devices
{
    public class METLocation : SOLNOTECWeatherDevice
    {
        public METLocation(string point)
        {
            ID = point;
            Name = point;
            Manufacturer = "Met Norway";
            Model = "Locationforecast";
            isCelsius = true;
            isAvailable = false;
            pressureUnits = "kPa";
            hasTemperature = true;
            hasHumidity = true;
            hasPressure = true;
            hasWind = true;
            hasUV = true;
            hasForecast = true;
        }
    }
}
