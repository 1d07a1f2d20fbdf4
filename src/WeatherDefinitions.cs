/*
 * Plain data classes that Json.NET fills from JSON by matching each JsonProperty name; they hold
 * no logic. Several response shapes are modeled: feature collections whose "features" items wrap
 * their data under "properties", a document whose text and numbers are keyed by "en", and a report
 * with current, daily and alert sections. Reading a value usually means walking a chain of nested
 * objects, and any link is null when its key is absent or null in the JSON. Nullable numbers keep
 * a missing value apart from zero, while non-nullable ones fall back to 0 or false.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Each reading is a Measurement, which pairs a nullable number with its unit string, so a station
/// that reports no gust yields WindGust.Value == null rather than 0. Station is a bare string here,
/// unlike the TextValue used for station in CurrentConditionsData.
/// </summary>
internal sealed class Observation
{
    [JsonProperty("timestamp")]
    public string Timestamp { get; set; }

    [JsonProperty("textDescription")]
    public string TextDescription { get; set; }

    [JsonProperty("temperature")]
    public Measurement Temperature { get; set; }

    [JsonProperty("windDirection")]
    public Measurement WindDirection { get; set; }

    [JsonProperty("windSpeed")]
    public Measurement WindSpeed { get; set; }

    [JsonProperty("windGust")]
    public Measurement WindGust { get; set; }

    [JsonProperty("barometricPressure")]
    public Measurement BarometricPressure { get; set; }

    [JsonProperty("relativeHumidity")]
    public Measurement RelativeHumidity { get; set; }

    [JsonProperty("precipitationLastHour")]
    public Measurement PrecipitationLastHour { get; set; }

    [JsonProperty("station")]
    public string Station { get; set; }
}

/// <summary>
/// Features stays null, not empty, when the JSON has no "features" key, so loops over it need a
/// null check first.
/// </summary>
internal sealed class GeoFeatureCollection
{
    [JsonProperty("features")]
    public List<GeoFeature> Features { get; set; }
}

/// <summary>
/// Wraps a localized string under "value", so reading it means going through Value and then English,
/// and either step may be null.
/// </summary>
internal sealed class TextValue
{
    [JsonProperty("value")]
    public LocalizedText Value { get; set; }
}

internal sealed class StationProperties
{
    [JsonProperty("stationIdentifier")]
    public string StationIdentifier { get; set; }

    [JsonProperty("name")]
    public string Name { get; set; }
}

/// <summary>
/// Only the "en" key is read and any other language keys are dropped. EnglishValue is null both
/// when "en" is missing and when it is JSON null.
/// </summary>
internal sealed class LocalizedNumber
{
    [JsonProperty("en")]
    public double? EnglishValue { get; set; }
}

/// <summary>
/// Id is read here from the feature and again inside AlertProperties from "properties.id"; they are
/// separate fields and nothing here checks that they match.
/// </summary>
internal sealed class AlertFeature
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("properties")]
    public AlertProperties Properties { get; set; }
}

/// <summary>
/// Min and Max are non-nullable, so a missing "min" leaves 0 and cannot be told apart from a real
/// 0, while an explicit JSON null makes Json.NET throw during deserialization.
/// </summary>
internal sealed class Range
{
    [JsonProperty("min")]
    public double Min { get; set; }

    [JsonProperty("max")]
    public double Max { get; set; }
}

internal sealed class DetailsContainer
{
    [JsonProperty("details")]
    public MeteorologicalMetrics Details { get; set; }
}

internal sealed class ObservationFeatureCollection
{
    [JsonProperty("features")]
    public List<ObservationFeature> Features { get; set; }
}

internal sealed class GeoFeature
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("geometry")]
    public PointGeometry Geometry { get; set; }

    [JsonProperty("properties")]
    public GeoProperties Properties { get; set; }
}

/// <summary>
/// A current temperature is reached as CurrentConditions.Temperature.Value.EnglishValue, and any of
/// those three steps may be null.
/// </summary>
internal sealed class NumericValue
{
    [JsonProperty("value")]
    public LocalizedNumber Value { get; set; }
}

internal sealed class StationCollection
{
    [JsonProperty("features")]
    public List<StationFeature> Features { get; set; }
}

internal sealed class ForecastResponse
{
    [JsonProperty("properties")]
    public ForecastData Properties { get; set; }
}

internal sealed class AlertProperties
{
    [JsonProperty("id")]
    public string Id { get; set; }

    [JsonProperty("event")]
    public string EventName { get; set; }

    [JsonProperty("headline")]
    public string Headline { get; set; }

    [JsonProperty("severity")]
    public string Severity { get; set; }

    [JsonProperty("urgency")]
    public string Urgency { get; set; }

    [JsonProperty("certainty")]
    public string Certainty { get; set; }

    [JsonProperty("onset")]
    public string Onset { get; set; }

    [JsonProperty("effective")]
    public string Effective { get; set; }

    [JsonProperty("ends")]
    public string Ends { get; set; }

    [JsonProperty("expires")]
    public string Expires { get; set; }
}

/// <summary>
/// Each section stays null when its key is absent; an empty JSON array gives an empty list instead.
/// </summary>
internal sealed class WeatherReport
{
    [JsonProperty("current")]
    public ForecastSnapshot Current { get; set; }

    [JsonProperty("daily")]
    public List<DailyForecast> Daily { get; set; }

    [JsonProperty("alerts")]
    public List<WeatherAlert> Alerts { get; set; }
}

/// <summary>
/// The timestamp is kept as the raw string and is not parsed into a date here.
/// </summary>
internal sealed class UpdateInfo
{
    [JsonProperty("updated_at")]
    public string UpdatedAt { get; set; }
}

/// <summary>
/// Temperature is a bare nullable number, while precipitation probability arrives as a
/// value-plus-unit object. IsDaytime becomes false when the key is missing, the same as an explicit
/// false.
/// </summary>
internal sealed class ForecastPeriod
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("startTime")]
    public string StartTime { get; set; }

    [JsonProperty("isDaytime")]
    public bool IsDaytime { get; set; }

    [JsonProperty("temperature")]
    public double? Temperature { get; set; }

    [JsonProperty("shortForecast")]
    public string ShortForecast { get; set; }

    [JsonProperty("icon")]
    public string Icon { get; set; }

    /// <summary>
    /// A missing "probabilityOfPrecipitation" leaves this null, and one present with a null value
    /// gives a Measurement whose Value is null, so both cases need handling.
    /// </summary>
    [JsonProperty("probabilityOfPrecipitation")]
    public Measurement PrecipitationProbability { get; set; }
}

internal sealed class GeoProperties
{
    [JsonProperty("name")]
    public LocalizedText Name { get; set; }
}

/// <summary>
/// Every field, including issue and expiry times, is a LocalizedText, so times come through as
/// English strings and are never parsed here.
/// </summary>
internal sealed class WarningItem
{
    [JsonProperty("description")]
    public LocalizedText Description { get; set; }

    [JsonProperty("type")]
    public LocalizedText Type { get; set; }

    [JsonProperty("alertColourLevel")]
    public LocalizedText AlertColourLevel { get; set; }

    [JsonProperty("eventIssue")]
    public LocalizedText EventIssue { get; set; }

    [JsonProperty("expiryTime")]
    public LocalizedText ExpiryTime { get; set; }
}

/// <summary>
/// UnitCode is carried as text and no conversion is applied, so callers must read it before
/// comparing values that arrive in different units.
/// </summary>
internal sealed class Measurement
{
    [JsonProperty("value")]
    public double? Value { get; set; }

    [JsonProperty("unitCode")]
    public string UnitCode { get; set; }
}

/// <summary>
/// LastUpdated is a plain string, while the timestamp under currentConditions is a LocalizedText,
/// so the two are read in different ways.
/// </summary>
internal sealed class ForecastData
{
    [JsonProperty("lastUpdated")]
    public string LastUpdated { get; set; }

    [JsonProperty("currentConditions")]
    public CurrentConditionsData CurrentConditions { get; set; }

    [JsonProperty("forecastGroup")]
    public ForecastGroup ForecastGroup { get; set; }

    [JsonProperty("warnings")]
    public List<WarningItem> Warnings { get; set; }
}

internal sealed class AlertCollection
{
    [JsonProperty("features")]
    public List<AlertFeature> Features { get; set; }
}

internal sealed class LocationInfo
{
    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("state")]
    public string State { get; set; }

    [JsonProperty("country")]
    public string Country { get; set; }
}

/// <summary>
/// The snake_case keys differ from the camelCase used by most other classes in this file, so each
/// name must match the JSON exactly.
/// </summary>
internal sealed class PrecipitationDetails
{
    [JsonProperty("probability_of_precipitation")]
    public double? ProbabilityOfPrecipitation { get; set; }

    [JsonProperty("air_temperature_min")]
    public double? AirTemperatureMin { get; set; }
}

internal sealed class ObservationFeature
{
    [JsonProperty("properties")]
    public Observation Properties { get; set; }
}

/// <summary>
/// PrecipChance is a JToken so it can hold whatever JSON shape "pop" takes, whether a number, a
/// string or an object; callers have to inspect its Type before converting it.
/// </summary>
internal sealed class AbbreviatedForecast
{
    [JsonProperty("textSummary")]
    public LocalizedText Summary { get; set; }

    [JsonProperty("icon")]
    public IconLink Icon { get; set; }

    [JsonProperty("pop")]
    public JToken PrecipChance { get; set; }
}

/// <summary>
/// English is null when the "en" key is missing, so chains such as Period.Name.English can end in
/// null even when every object above it exists.
/// </summary>
internal sealed class LocalizedText
{
    [JsonProperty("en")]
    public string English { get; set; }
}

internal sealed class StationFeature
{
    [JsonProperty("properties")]
    public StationProperties Properties { get; set; }
}

internal sealed class IconLink
{
    [JsonProperty("url")]
    public string Url { get; set; }
}

/// <summary>
/// Time is kept as the raw string, so ordering or matching entries by time needs parsing outside
/// these classes.
/// </summary>
internal sealed class TimedData
{
    [JsonProperty("time")]
    public string Time { get; set; }

    [JsonProperty("data")]
    public ForecastTimeseriesData Data { get; set; }
}

/// <summary>
/// UnixTime is non-nullable, so a missing "dt" gives 0 and an explicit null throws during
/// deserialization. PrecipitationChance is nullable, so a day without "pop" shows up as null rather
/// than 0.
/// </summary>
internal sealed class DailyForecast
{
    [JsonProperty("dt")]
    public long UnixTime { get; set; }

    [JsonProperty("temp")]
    public Range TemperatureRange { get; set; }

    [JsonProperty("pop")]
    public double? PrecipitationChance { get; set; }

    [JsonProperty("weather")]
    public List<WeatherCondition> Weather { get; set; }
}

internal sealed class PropertiesWrapper
{
    [JsonProperty("properties")]
    public ForecastTimeseries Properties { get; set; }
}

internal sealed class GridPointFeature
{
    [JsonProperty("properties")]
    public GridPointProperties Properties { get; set; }
}

internal sealed class CurrentConditionsData
{
    [JsonProperty("timestamp")]
    public LocalizedText Timestamp { get; set; }

    [JsonProperty("condition")]
    public LocalizedText Condition { get; set; }

    [JsonProperty("temperature")]
    public NumericValue Temperature { get; set; }

    [JsonProperty("relativeHumidity")]
    public NumericValue RelativeHumidity { get; set; }

    [JsonProperty("pressure")]
    public NumericValue Pressure { get; set; }

    [JsonProperty("wind")]
    public WindInfo Wind { get; set; }

    [JsonProperty("station")]
    public TextValue Station { get; set; }
}

internal sealed class WindInfo
{
    [JsonProperty("speed")]
    public NumericValue Speed { get; set; }

    [JsonProperty("gust")]
    public NumericValue Gust { get; set; }

    [JsonProperty("bearing")]
    public NumericValue Bearing { get; set; }
}

/// <summary>
/// Start and End default to 0 when their keys are missing, so a 0 can mean either an absent time or
/// a real zero value.
/// </summary>
internal sealed class WeatherAlert
{
    [JsonProperty("sender_name")]
    public string SenderName { get; set; }

    [JsonProperty("event")]
    public string EventName { get; set; }

    [JsonProperty("start")]
    public long Start { get; set; }

    [JsonProperty("end")]
    public long End { get; set; }

    [JsonProperty("description")]
    public string Description { get; set; }
}

/// <summary>
/// A period's display name is read as Period.Name.English, and each of those three steps may be
/// null.
/// </summary>
internal sealed class ForecastItem
{
    [JsonProperty("period")]
    public ForecastPeriodName Period { get; set; }

    [JsonProperty("temperatures")]
    public TemperatureCollection Temperatures { get; set; }

    [JsonProperty("abbreviatedForecast")]
    public AbbreviatedForecast AbbreviatedForecast { get; set; }
}

internal sealed class CityState
{
    [JsonProperty("city")]
    public string City { get; set; }

    [JsonProperty("state")]
    public string State { get; set; }
}

internal sealed class ForecastSummary
{
    [JsonProperty("summary")]
    public SymbolSummary Summary { get; set; }

    [JsonProperty("details")]
    public PrecipitationDetails Details { get; set; }
}

internal sealed class ForecastFeature
{
    [JsonProperty("properties")]
    public PeriodCollection Properties { get; set; }
}

internal sealed class ForecastPeriodName
{
    [JsonProperty("textForecastName")]
    public LocalizedText Name { get; set; }
}

/// <summary>
/// The forecast and station entries are single strings rather than lists or parsed objects, so
/// following them means handling each string separately, and each is null when its key is absent.
/// </summary>
internal sealed class GridPointProperties
{
    [JsonProperty("gridId")]
    public string GridId { get; set; }

    [JsonProperty("forecast")]
    public string ForecastUrl { get; set; }

    [JsonProperty("observationStations")]
    public string ObservationStations { get; set; }

    [JsonProperty("forecastZone")]
    public string ForecastZone { get; set; }

    [JsonProperty("county")]
    public string County { get; set; }

    [JsonProperty("fireWeatherZone")]
    public string FireWeatherZone { get; set; }

    [JsonProperty("timeZone")]
    public string TimeZone { get; set; }

    [JsonProperty("relativeLocation")]
    public RelativeLocationFeature RelativeLocation { get; set; }
}

/// <summary>
/// Forecasts keeps the order of the JSON array, and no sorting is done here.
/// </summary>
internal sealed class ForecastGroup
{
    [JsonProperty("forecasts")]
    public List<ForecastItem> Forecasts { get; set; }
}
