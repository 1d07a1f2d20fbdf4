using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Device;
using Xunit;

namespace OnlineWeather.Tests
{
	public class SdkTests
	{
		[Fact]
		public void AnInterlockListKeepsTheLastModeChosen()
		{
			using (Host host = new Host())
			{
				CPLLCSDKDeviceListInterlock list = new CPLLCSDKDeviceListInterlock(host.Extension, new SOLNOTECListButtonsDevice { Name = "Shades" }, "mode", 3);
				Assert.Equal(string.Empty, list.Current);
				list.setMode("Open");
				list.setMode("Closed");
				Assert.Equal("Closed", list.Current);
			}
		}
	}
}
