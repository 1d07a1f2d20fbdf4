using System;
using System.IO;
using Crestron.SimplSharp;
using SOLNOTEC.License;
using SOLNOTEC.SDK.OnlineWeather;
using Xunit;

namespace OnlineWeather.Tests
{
	public class LicenseTests
	{
		[Fact]
		public void AKeyIsSevenGroupsOfFourAndDependsOnTheDllAndTheMac()
		{
			string key = SOLNOTECLicenseKey.getKey("Online.dll", "00:11:22:33:44:55");
			Assert.Matches("^[0-9a-f]{4}(-[0-9a-f]{4}){6}$", key);
			Assert.Equal(key, SOLNOTECLicenseKey.getKey("ONLINE.DLL", "00:11:22:33:44:55"));
			Assert.NotEqual(key, SOLNOTECLicenseKey.getKey("Other.dll", "00:11:22:33:44:55"));
			Assert.NotEqual(key, SOLNOTECLicenseKey.getKey("Online.dll", "00:11:22:33:44:56"));
		}

		[Fact]
		public void EntryNamesParseBackWithAndWithoutTheirParts()
		{
			string full = SOLNOTECLicenseFiles.entryName("SOLNOTEC.X", "ab-12", "id 1", "v1.2.3", "Toolkit");
			Assert.Equal("AB-12~SOLNOTEC.X~id1~1.2.3~Toolkit", full);
			SkuKey sk = SOLNOTECLicenseFiles.parse(full);
			Assert.Equal(new[] { "SOLNOTEC.X", "AB-12", "id1", "1.2.3", "Toolkit" }, new[] { sk.sku, sk.key, sk.id, sk.version, sk.bundle });
			Assert.True(sk.isEntry);

			sk = SOLNOTECLicenseFiles.parse(SOLNOTECLicenseFiles.entryName("SOLNOTEC.X", "ab-12", "", "", "NoBundle"));
			Assert.Equal(new[] { "SOLNOTEC.X", "AB-12", "", "", "" }, new[] { sk.sku, sk.key, sk.id, sk.version, sk.bundle });

			sk = SOLNOTECLicenseFiles.parse("plain");
			Assert.False(sk.isEntry);
			Assert.Equal("plain", sk.sku);
			Assert.True(SOLNOTECLicenseFiles.isFree(SOLNOTECLicenseFiles.parse(SOLNOTECLicenseFiles.freeName("SOLNOTEC.X"))));
		}

		[Fact]
		public void AKeyThatIsNotHexOrTooLongIsInvalid()
		{
			Assert.Equal("INVALID", SOLNOTECLicenseFiles.fileKey("12-XY"));
			Assert.Equal("INVALID", SOLNOTECLicenseFiles.fileKey(new string('A', 65)));
			Assert.Equal(new string('A', 64), SOLNOTECLicenseFiles.fileKey(new string('a', 64)));
		}

		[Fact]
		public void ListKeysLeavesOutTemporaryFiles()
		{
			string folder = Path.Combine(Path.GetTempPath(), "ow-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "AB~SOLNOTEC.X"), "");
			File.WriteAllText(Path.Combine(folder, "CD~SOLNOTEC.Y.tmp"), "");
			SkuKey sk = Assert.Single(SOLNOTECLicenseFiles.ListKeys(folder));
			Assert.Equal("SOLNOTEC.X", sk.sku);
			Directory.Delete(folder, true);
		}

		[Fact]
		public void TheDriverVersionComesFromTheManifest()
		{
			string version = SOLNOTECLicenseFiles.driverVersion(typeof(Extension).Assembly);
			Assert.Matches(@"^\d+\.\d+\.\d+$", version);
			Assert.Contains(version, File.ReadAllText(Host.Repo("src/OnlineWeather.clz")));
			Assert.Equal(string.Empty, SOLNOTECLicenseFiles.driverVersion(typeof(CrestronConsole).Assembly));
		}

		[Fact]
		public void AtLeastComparesWithTheControlSystemsVersion()
		{
			Version v = typeof(CrestronConsole).Assembly.GetName().Version;
			Assert.Equal($"{v.Major}.{v.Minor}.{v.Build}", SOLNOTECHomeVersion.version());
			Assert.True(SOLNOTECHomeVersion.atLeast(v.Major, v.Minor));
			Assert.True(SOLNOTECHomeVersion.atLeast(v.Major, v.Minor - 1));
			Assert.True(SOLNOTECHomeVersion.atLeast(v.Major - 1, v.Minor + 1));
			Assert.False(SOLNOTECHomeVersion.atLeast(v.Major, v.Minor + 1));
			Assert.False(SOLNOTECHomeVersion.atLeast(v.Major + 1, 0, true));
		}
	}
}
