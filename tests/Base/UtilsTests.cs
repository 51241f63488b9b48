/*
 * Exercises small utility types one at a time: list change events, the shared timer firing a
 * scheduled callback, three phone number formatters and a string discriminator that collapses
 * repeated pushes. Each check drives the type directly and compares what it reported or returned
 * with a fixed expectation.
 */
using System.Collections.Generic;
using System.Threading;
using Xunit;
using ZentaTor.BriraTia.Utils.Collections;
using ZentaTor.BriraTia.Utils.Discriminator;
using ZentaTor.BriraTia.Utils.EventArgs;
using ZentaTor.BriraTia.Utils.TAPI.Formatters;
using ZentaTor.BriraTia.Utils.Timers;

namespace ZentaTor.Tests.Base
{
    public class UtilsTests
    {
        [Fact]
        public void MonitorableListRaisesItsListEvents()
        {
            var list = new MonitorableList<string>();
            var seen = new List<string>();
            // Each event is recorded as "Operation:Item", so adding and then removing "a" gives
            // "Added:a" and then "Removed:a".
            list.Changed += (s, e) => seen.Add(e.Operation + ":" + e.Item);
            list.Add("a");
            list.Remove("a");
            list.Remove("missing");
            // Removing an item the list does not hold raises no event, so only two entries are
            // expected.
            Assert.Equal(new[] { "Added:a", "Removed:a" }, seen);
        }

        [Fact]
        public void MultiTimerFiresAScheduledObject()
        {
            var fired = new ManualResetEvent(false);
            MultiTimer.Instance.Start();
            MultiTimer.Instance.ScheduleObject(new Timeoutable(() => fired.Set()), new TimerCounter(150));
            // The shared timer is started before the callback is scheduled, and the check fails if
            // the event is not set within 3000 ms.
            Assert.True(fired.WaitOne(3000));
        }

        [Theory]
        [InlineData("612987654321", "61 (29) 8765 4321")]
        [InlineData("1234567", "1234567")]
        public void BasicFormatterGroupsFromTheRight(string number, string expected)
        {
            // Example: twelve digits become "61 (29) 8765 4321", grouped from the right as four,
            // then four, then two in brackets, with the rest in front; seven digits come back
            // unchanged.
            Assert.Equal(expected, BasicPhoneNumberFormatter.Instance.Format(number));
        }

        [Fact]
        public void USFormatterPutsTheAreaCodeInBrackets()
        {
            Assert.Equal("(212) 555 1234", USPhoneNumberFormatter.Instance.Format("2125551234"));
            // Dashes are stripped before the groups are counted.
            Assert.Equal("1 (212) 555 1234", PhoneNumberFormatterCore.Format("1-212-555-1234"));
        }

        [Fact]
        public void AustralianFormatterFormatsMobilesAndHoursLines()
        {
            Assert.Equal("0(412) 345 678", AustralianPhoneNumberFormatter.Instance.Format("0412345678"));
            // CheckExcept is expected to accept the six-digit number and reject the ten-digit one.
            Assert.True(AustralianPhoneNumberFormatter.Instance.CheckExcept("131234"));
            Assert.False(AustralianPhoneNumberFormatter.Instance.CheckExcept("0298765432"));
        }

        [Fact]
        public void StringDiscriminatorReportsEachRunOnce()
        {
            var d = new StringDiscriminator();
            var seen = new List<string>();
            d.Update += s => seen.Add(s);
            foreach (var s in new[] { "a", "a", "b", "b", "c" }) d.Push(s);
            // Flush follows the last push, and the expected list then includes the final run; a
            // value pushed several times in a row gives one report.
            d.Flush();
            Assert.Equal(new[] { "a", "b", "c" }, seen);
        }
    }
}
