/*
 * Checks HtmlAzurePriceService.GetPrice, the hourly price of a machine built with only the fields
 * the price depends on: OS, size, location, instance status, source image and an optional
 * language.
 */
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Services;
using Xunit;

namespace MobileAzureManager.Tests.Core
{
    [Collection("Mvx")]
    public class HtmlAzurePriceServiceTests
    {
        private readonly HtmlAzurePriceService _service;

        public HtmlAzurePriceServiceTests()
        {
            CoreServices.Register();
            _service = new HtmlAzurePriceService();
        }

        private static VirtualMachine Vm(string os, string size, string location, InstanceStatus status = InstanceStatus.ReadyRole, string image = null)
        {
            return new VirtualMachine { OperatingSystem = os, Size = size, Location = location, InstanceStatus = status, SourceImageName = image };
        }

        [Theory]
        [InlineData("Windows", "Small", "West Europe", 0.099)]
        [InlineData("linux", "Small", "West US", 0.06)]
        [InlineData("Haiku", "Small", "West US", 0.09)]
        [InlineData("Windows", "Basic_A1", "East US", 0.075)]
        [InlineData("Windows", "Small", "Mars Central", 0.09)]
        [InlineData("Windows", "ExtraLarge", "West US", 0.72)]
        [InlineData("Windows", "A1", "West US", 0)]
        [InlineData("Windows", "Huge", "West US", 0)]
        [InlineData("Windows", "Small", "", 0)]
        public void GetPrice_FindsOsTierSizeAndRegion_WithWindowsAndWestUsFallbacks(string os, string size, string location, double expected)
        {
            // Compared to 4 decimal places, so floating-point results still match.
            Assert.Equal(expected, _service.GetPrice(Vm(os, size, location)), 4);
        }

        [Theory]
        [InlineData("Linux", "b39f27a8b8c64d52b05eac6a62ebad85__suse-sles-12-priority-v20150213", 0.1)]
        [InlineData("Windows", "fb83b3509582419d99629ce476bcb5c8__SQL-Server-2014-Web-12.0.2430.0", 0.11)]
        [InlineData("Windows", "fb83b3509582419d99629ce476bcb5c8__SQL-Server-2014-Enterprise-12.0.2430.0", 1.69)]
        public void GetPrice_UsesImageForSuseTierAndSqlSurcharge(string os, string image, double expected)
        {
            Assert.Equal(expected, _service.GetPrice(Vm(os, "Small", "West US", image: image)), 4);
        }

        [Theory]
        [InlineData(InstanceStatus.StoppedDeallocated, 0)]
        [InlineData(InstanceStatus.FailedStartingRole, 0)]
        [InlineData(InstanceStatus.StoppedVM, 0.09)]
        [InlineData(InstanceStatus.ReadyRole, 0.09)]
        public void GetPrice_IsZeroOnlyForDeallocatedOrFailedMachines(InstanceStatus status, double expected)
        {
            Assert.Equal(expected, _service.GetPrice(Vm("Windows", "Small", "West US", status)), 4);
        }

        [Theory]
        [InlineData("de", 0.0675)]
        [InlineData("en", 0.09)]
        [InlineData(null, 0.09)]
        public void GetPrice_ConvertsToEuroOnlyForGerman(string language, double expected)
        {
            Assert.Equal(expected, _service.GetPrice(Vm("Windows", "Small", "West US"), language), 4);
        }
    }
}
