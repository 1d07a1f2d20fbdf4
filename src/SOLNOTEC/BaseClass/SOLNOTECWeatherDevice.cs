/*
 * Holds one weather snapshot as plain settable properties on top of a sensor device base class.
 * Has-flags say which groups of values are meaningful. Lists of forecast days, alerts and
 * per-sensor readings hang off the device. The ToString methods build one-line summaries, and the
 * device summary prints "n/a" for any group whose flag is false. Nothing here fetches or checks
 * data, so values keep their defaults until a caller sets them.
 */
using System;
using System.Collections.Generic;

namespace SOLNOTEC.BaseClass {
	public class SOLNOTECWeatherDevice : SOLNOTECSensorDevice {

		#region Properties

		/// <summary>
		/// ToString prints windSpeed, windGust and windDirection only when this is true; windLull
		/// is never printed, and all wind values stay 0 until set.
		/// </summary>
		public bool hasWind { get; set; } = false;

		public double windSpeed { get; set; } = 0;

		public double windGust { get; set; } = 0;

		public double windLull { get; set; } = 0;

		public long windDirection { get; set; } = 0;

		/// <summary>
		/// Gates isRaining and rainToday in ToString; rainRate is not part of the summary.
		/// </summary>
		public bool hasRain { get; set; } = false;

		public bool isRaining { get; set; } = false;

		public double rainRate { get; set; } = 0;

		public double rainToday { get; set; } = 0;

		public bool hasUV { get; set; } = false;

		public double uv { get; set; } = 0;

		public bool hasSolarRadiation { get; set; } = false;

		public long solarRadiation { get; set; } = 0;

		/// <summary>
		/// Gates lightningCount and lightningDistance in ToString; lightningTime stays
		/// DateTime.MinValue until set and is not printed.
		/// </summary>
		public bool hasLightning { get; set; } = false;

		public long lightningDistance { get; set; } = 0;
		
		public long lightningCount { get; set; } = 0;
		
		public DateTime lightningTime { get; set; } = DateTime.MinValue;

		public bool hasBattery { get; set; } = false;

		public double batteryVolts { get; set; } = 0;

		/// <summary>
		/// Not read in this file; ToString reports forecast.Count whether or not this flag is set.
		/// </summary>
		public bool hasForecast { get; set; } = false;

		public string conditions { get; set; } = string.Empty;

		/// <summary>
		/// Starts as an empty list rather than null, so forecast.Count in ToString works on a new
		/// instance.
		/// </summary>
		public List<SOLNOTECWeatherForecast> forecast { get; set; } = new List<SOLNOTECWeatherForecast>();

		public DateTime updated { get; set; } = DateTime.MinValue;

		public bool hasAlerts { get; set; } = false;

		public List<SOLNOTECWeatherAlert> alerts { get; set; } = new List<SOLNOTECWeatherAlert>();

		public bool hasSensors { get; set; } = false;

		public List<SOLNOTECWeatherSensor> sensors { get; set; } = new List<SOLNOTECWeatherSensor>();

		public bool isStationPressure { get; set; } = false;

		public bool hasElevation { get; set; } = false;

		public double elevation { get; set; } = 0;

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>
		
		public SOLNOTECWeatherDevice() {}

		/// <summary>
		/// Represent this instance as a string.
		/// </summary>
		/// <returns></returns>

		public override string ToString() {

			// The temperature, humidity and pressure flags and values come from the base class.
			// The "C" and "km/h" labels are fixed text, and no unit conversion happens here.
			return @"ID: " + ID + @" Name: " + Name + @" Temperature: " +
				( hasTemperature ? string.Format(@"{0} C", temperature) : @"n/a" ) + @" Humidity: " +
				( hasHumidity ? string.Format(@"{0}%", humidity) : @"n/a" ) + @" Pressure: " +
				( hasPressure ? string.Format(@"{0}", pressure) : @"n/a" ) + @" Wind: " +
				( hasWind ? string.Format(@"{0} km/h, gusting {1} km/h, from {2} deg", windSpeed, windGust, windDirection) : @"n/a" ) + @" Rain: " +
				( hasRain ? string.Format(@"Raining: {0}, {1} mm", isRaining, rainToday) : @"n/a" ) + @" Condition: " +
				string.Format(@"{0}, Lightning: {1}, Forecast: {2} days", conditions, ( hasLightning ? string.Format(@"{0} strokes, {1} km", lightningCount, lightningDistance) : @"n/a" ), forecast.Count);
		}
	}

	/// <summary>
	/// Holds one forecast day.
	/// </summary>

	public class SOLNOTECWeatherForecast {

		#region Properties

		/// <summary>
		/// Stays DateTime.MinValue until a caller fills in the day.
		/// </summary>
		public DateTime date { get; set; } = DateTime.MinValue;

		public string conditions { get; set; } = string.Empty;

		public string icon { get; set; } = string.Empty;

		public double high { get; set; } = 0;

		public double low { get; set; } = 0;

		public long precipChance { get; set; } = 0;

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>

		public SOLNOTECWeatherForecast() {}

		/// <summary>
		/// Represent this instance as a string.
		/// </summary>
		/// <returns></returns>

		public override string ToString() => String.Format(@"{0} {1} ({2}/{3})", date, conditions, high, low, precipChance);
	}
	
	/// <summary>
	/// Holds an individual weather sensor.
	/// </summary>

	public class SOLNOTECWeatherSensor {

		#region Properties

		public string id { get; set; } = string.Empty;

		public string name { get; set; } = string.Empty;

		public SOLNOTECWeatherSensorKind kind { get; set; }

		/// <summary>
		/// When false, ToString adds "(not present)" but still prints the other fields.
		/// </summary>
		public bool isPresent { get; set; } = false;

		public double temperature { get; set; } = 0;
		
		/// <summary>
		/// Starts at -1 rather than 0, so an unset humidity can be told apart from a real 0
		/// reading.
		/// </summary>
		public long humidity { get; set; } = -1;

		public double value { get; set; } = 0;

		public bool isWet { get; set; } = false;

		#endregion

		/// <summary>
		/// Constructor.
		/// </summary>

		public SOLNOTECWeatherSensor() {}

		/// <summary>
		/// Represent this instance as a string.
		/// </summary>
		/// <returns></returns>

		public override string ToString() => string.Format(@"{0} {1} - {2} {3} {4} {5} {6} {7}", id, name, kind, isPresent ? string.Empty : @"(not present)", temperature, humidity, value, isWet);
	}
}
