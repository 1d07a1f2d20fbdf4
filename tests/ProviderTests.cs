using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Devices;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.Support;
using Xunit;

namespace OnlineWeather.Tests
{
	/// <summary>
	/// The providers through the extension and the host stand-in, against the weather stand-in
	/// (run under stubs/weather-server/run.sh).
	/// </summary>
	public class ProviderTests
	{
		private static void AssertCurrent(Host host, JObject site, double pressureScale)
		{
			JToken c = site["current"];
			Assert.True((bool)host["available"]);
			Assert.Equal((double)c["temperature"], (double)host["temperature"], 6);
			Assert.Equal((long)c["humidity"], (long)host["humidity"]);
			Assert.Equal((double)c["pressure"] / pressureScale, (double)host["pressure"], 6);
			Assert.Equal((double)c["windSpeed"], (double)host["windSpeed"], 6);
			Assert.Equal(Math.Max((double)c["windGust"], (double)c["windSpeed"]), (double)host["windGust"], 6);
			Assert.Equal((long)c["windDirection"], (long)host["windDirection"]);
			Assert.True(DateTime.Now - (DateTime)host["updated"] < TimeSpan.FromHours(2));
		}

		private static void AssertDay(JToken day, SOLNOTECWeatherForecast actual, int index)
		{
			Assert.Equal(DateTime.Today.AddDays(index), actual.date);
			Assert.Equal((double)day["high"], actual.high, 6);
			Assert.Equal((double)day["low"], actual.low, 6);
		}

		[Fact]
		public void MetNorwayShowsTheNearestSitesReadingsAndDays()
		{
			JObject site = Host.Site("Oslo");
			using (Host host = new Host())
			{
				Assert.Null(host.Apply("Met Norway", "", "59.9139", "10.7522"));

				Assert.Equal(CPLLCSDKExtension.name, host["name"]);
				Assert.Equal("Met Norway", host["provider"]);
				AssertCurrent(host, site, 100);
				Assert.Equal((double)site["current"]["uv"], (double)host["uv"], 6);
				Assert.Equal(CPLLCMETNorway.words((string)site["current"]["symbol"]), host["conditions"]);
				Assert.Equal(7, host.Device.forecast.Count);
				for (int i = 0; i < 7; i++)
				{
					AssertDay(site["daily"][i], host.Device.forecast[i], i);
					Assert.Equal(CPLLCMETNorway.words((string)site["daily"][i]["symbol"]), host.Device.forecast[i].conditions);
				}
				Assert.Equal(7, ((string[])host["forecast"]).Length);
			}
		}

		[Fact]
		public void ALatitudeOrLongitudeOutOfRangeIsRefusedAndNothingLinks()
		{
			using (Host host = new Host())
			{
				Assert.Equal("Must be a valid number between -90 and +90", host.Apply("Met Norway", "", "north", "10").Errors["latitude"]);
				Assert.Equal("Must be a valid number between -90 and +90", host.Apply("Met Norway", "", "90.5", "10").Errors["latitude"]);
				Assert.Equal("Must be a valid number between -180 and +180", host.Apply("Met Norway", "", "59", "-181").Errors["longitude"]);
				Assert.Equal(0, host.Count("linkMetNorway"));
				Assert.False((bool)host["available"]);
			}
		}

		[Fact]
		public void TheSameSettingsKeepTheDriverAndAChangeRelinks()
		{
			using (Host host = new Host())
			{
				Assert.Null(host.Apply("Met Norway", "", "59.9139", "10.7522"));
				Assert.Null(host.Apply("Met Norway", "", "59.9139", "10.7522"));
				Assert.Equal(1, host.Count("linkMetNorway"));
				Assert.Null(host.Apply("Met Norway", "", "59.92", "10.7522"));
				Assert.Equal(2, host.Count("linkMetNorway"));
			}
		}

		[Fact]
		public void NationalWeatherServiceShowsTheStationTheDaysAndTheAlerts()
		{
			JObject site = Host.Site("Topeka");
			using (Host host = new Host())
			{
				Assert.Null(host.Apply("National Weather Service", "", "39.0473", "-95.6752"));

				Assert.Equal("Topeka, KS", host["name"]);
				AssertCurrent(host, site, 100);
				Assert.Equal(7, host.Device.forecast.Count);
				for (int i = 0; i < 7; i++) { AssertDay(site["daily"][i], host.Device.forecast[i], i); }
				SOLNOTECWeatherAlert alert = Assert.Single(host.Device.alerts);
				Assert.Equal((string)site["alerts"][0]["headline"], alert.summary);
				Assert.Equal("Moderate Expected Likely", $"{alert.severity} {alert.urgency} {alert.certainty}");
			}
		}

		[Fact]
		public void NationalWeatherServiceRefusesAPointItDoesNotKnow()
		{
			using (Host host = new Host())
			{
				Assert.StartsWith("Change latitude and/or longitude", host.Apply("National Weather Service", "", "0", "0").Errors["latitude"]);
			}
		}

		[Fact]
		public void ALeadingNightStartsItsOwnDay()
		{
			JObject site = Host.Site("Denver");
			using (Host host = new Host())
			{
				Assert.Null(host.Apply("National Weather Service", "", "39.7392", "-104.9903"));

				SOLNOTECWeatherForecast first = host.Device.forecast[0];
				Assert.Equal((double)site["daily"][0]["low"], first.high, 6);
				Assert.Equal((double)site["daily"][0]["low"], first.low, 6);
				AssertDay(site["daily"][1], host.Device.forecast[1], 1);
			}
		}

		[Fact]
		public void OpenWeatherMapShowsThePlaceTheReadingsTheDaysAndTheAlerts()
		{
			JObject site = Host.Site("Oslo");
			using (Host host = new Host())
			{
				Assert.Null(host.Apply("OpenWeatherMap", "stand-in-key", "59.9139", "10.7522"));

				Assert.Equal("Oslo, NO", host["name"]);
				AssertCurrent(host, site, 100);
				Assert.Equal("Light Snow", host["conditions"]);
				for (int i = 0; i < 7; i++)
				{
					AssertDay(site["daily"][i], host.Device.forecast[i], i);
					Assert.Equal((long)site["daily"][i]["precipChance"], host.Device.forecast[i].precipChance);
				}
				Assert.Equal((string)site["alerts"][0]["event"], Assert.Single(host.Device.alerts).summary);
			}
		}

		[Fact]
		public void OpenWeatherMapAsksForAMissingTokenAndRefusesAnUnknownOne()
		{
			using (Host host = new Host())
			{
				Assert.Equal("Enter access token", host.Apply("OpenWeatherMap", "", "59.9139", "10.7522").Errors["zip"]);
				Assert.Equal("Access token invalid", host.Apply("OpenWeatherMap", "wrong-key", "59.9139", "10.7522").Errors["zip"]);
			}
		}

		[Fact]
		public void EnvironmentCanadaTakesTheNearestSiteWideningTheBoxWhenEmpty()
		{
			using (Host host = new Host())
			{
				Assert.Null(host.Apply("Environment Canada", "", "45.4215", "-75.6972"));
				Assert.Equal("Ottawa (Kanata - Orléans)", host["name"]);

				Assert.Null(host.Apply("Environment Canada", "", "47.5", "-75.7"));
				Assert.Equal("Gatineau", host["name"]);

				Assert.StartsWith("Change latitude and/or longitude", host.Apply("Environment Canada", "", "55", "-75.7").Errors["latitude"]);
			}
		}

		[Fact]
		public void AnEventNameWithoutTheSeparatorIsEachWordFormatted()
		{
			Assert.Equal("Snowfall Warning In Effect", SOLNOTECEnvCanada.eventName("  SNOWFALL warning  in effect "));
		}

		[Fact]
		public void GetJSONGivesDefaultWhenTheStatusIsNotOK()
		{
			using (JsonHttpClient http = new JsonHttpClient(false, true))
			{
				http.Link(CPLLCMETNorway.cBaseUrl, 0, JsonHttpClient.HTTPS);
				Assert.Null(http.getJSON<JObject>("locationforecast/2.0/compact?lat=0&lon=0", 3));
				Assert.Equal(System.Net.HttpStatusCode.NotFound, http.Response.StatusCode);
			}
		}
	}
}
