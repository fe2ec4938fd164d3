/*
 * Pins down three helpers: the holiday service's movable feasts, which all hang off the computed
 * Easter Sunday, IndexRange arithmetic on forward and backward ranges, and the issue service's
 * reading of an issue that has no description.
 */
using System;
using Callania.Rendering.Wpf.Util;
using EvraFen.Gemini;
using EvraFen.Services;
using Xunit;

namespace Robotics.Tests
{
    public class UiEvraFenFaultTests
    {
        [Fact]
        public void EasterHolidaysFollowTheGregorianComputus()
        {
            // Holidays are looked up by date and named in German. The movable ones are fixed
            // offsets from Easter Sunday: Good Friday two days before, Ascension thirty-nine days
            // after and Whit Monday fifty days after.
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

        [Fact]
        public void IndexRangeUnionIntersectAndContainKeepTheRangeBounds()
        {
            // Forward [2,5): 6 extends it to [2,7), the inside index 3 leaves it; backward (1,5]: 0 extends it to (-1,5].
            Assert.Equal(new IndexRange(2, 7), IndexRange.Union(new IndexRange(2, 5), 6));
            Assert.Equal(new IndexRange(2, 5), IndexRange.Union(new IndexRange(2, 5), 3));
            Assert.Equal(new IndexRange(5, -1), IndexRange.Union(new IndexRange(5, 1), 0));

            // Nested backward ranges overlap; the forward [3,6) ends where the backward (5,10] starts.
            Assert.Equal(new IndexRange(6, 3), IndexRange.Intersect(new IndexRange(9, 1), new IndexRange(6, 3)));
            // Ranges that only touch do not intersect, and this is checked in both argument
            // orders.
            Assert.False(new IndexRange(3, 6).Intersects(new IndexRange(10, 5)));
            Assert.False(new IndexRange(10, 5).Intersects(new IndexRange(3, 6)));

            // [2,8) holds the backward (3,6], and (1,9] holds the forward [4,7).
            Assert.True(new IndexRange(2, 8).Contains(new IndexRange(6, 3)));
            Assert.True(new IndexRange(9, 1).Contains(new IndexRange(4, 7)));
        }

        [Fact]
        public void GeminiService_LoadsIssueWithoutDescription()
        {
            var service = new GeminiService("https://tracker.test");
            // Issue 7 is created through the service's own manager with only a title and one
            // custom field that has just a name. GetIssue must read it back with a null
            // description and still keep that field.
            var issueDto = service.ServiceManager.Item.Create(new Countersoft.Gemini.Commons.Entity.Issue { Id = 7, Title = "No description" });
            issueDto.CustomFields.Add(new Countersoft.Gemini.Commons.Dto.CustomFieldDataDto { Name = "Remark" });

            var issue = service.GetIssue(7);

            Assert.Equal("No description", issue.Title);
            Assert.Null(issue.Description);
            Assert.Single(issue.CustomFields);
        }
    }
}
