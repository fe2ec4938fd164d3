using System;
using EvraFen.Services;
using Xunit;

namespace Robotics.Tests
{
    public class UiEvraFenFaultTests
    {
        [Fact]
        public void EasterHolidaysFollowTheGregorianComputus()
        {
            var service = new PublicHolidayService();

            // 2049: Easter Sunday is 18 April (the misplaced bracket gave 25 April).
            Assert.Equal("Ostersonntag", service.GetPublicHoliday(new DateTime(2049, 4, 18)));
            Assert.Equal("Karfreitag", service.GetPublicHoliday(new DateTime(2049, 4, 16)));
            Assert.Equal("Pfingstmontag", service.GetPublicHoliday(new DateTime(2049, 6, 7)));
            Assert.False(service.IsPublicHoliday(new DateTime(2049, 4, 25)));

            // 2024 was already right: Easter Sunday 31 March.
            Assert.Equal("Ostersonntag", service.GetPublicHoliday(new DateTime(2024, 3, 31)));
            Assert.Equal("Christi Himmelfahrt", service.GetPublicHoliday(new DateTime(2024, 5, 9)));
        }
    }
}
