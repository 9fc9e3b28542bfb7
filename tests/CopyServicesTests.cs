/*
 * Tests CopyServices on the reading models. DeepCopy must give a separate object that
 * FindDifference sees as equal until the copy is edited. FindDifference compares values without
 * regard to case and reports every property against a null source. CopySourceToTaget fills a new
 * object of the given type by property name.
 */
using System;
using Infrastructure.Services;
using Model;
using Xunit;

namespace Tests
{
    public class CopyServicesTests
    {
        private class Source
        {
            public string Name { get; set; }
        }

        [Fact]
        public void DeepCopyGivesAnEqualObjectThatIsEditedApart()
        {
            var reading = new Rs485Model(4) { AbsorbVoltage = "56.4", BatteryType = "1", Year = 2026 };
            var copy = (Rs485Model)CopyServices.DeepCopy(reading);
            Assert.NotSame(reading, copy);
            Assert.Empty(CopyServices.FindDifference(reading, copy));

            copy.AbsorbVoltage = "57";
            // BatteryType is set to the value it already held, so AbsorbVoltage is the only entry
            // in the difference, keyed by the property name and holding the new value.
            copy.BatteryType = "1";
            var difference = CopyServices.FindDifference(reading, copy);
            Assert.Equal("57", Assert.Single(difference).Value);
            Assert.True(difference.ContainsKey("AbsorbVoltage"));
            // The source still holds 56.4, which shows the edit reached only the copy.
            Assert.Equal("56.4", reading.AbsorbVoltage);
        }

        [Fact]
        public void FindDifferenceIgnoresCaseAndReportsEverythingWithoutASource()
        {
            var original = new Pv2000ProM { GridVoltageType = "230V" };
            var edited = new Pv2000ProM { GridVoltageType = "230v" };
            Assert.Empty(CopyServices.FindDifference(original, edited));
            // With a null source, the count equals every public property of Pv2000ProM. With a
            // null target, the call throws a plain Exception.
            Assert.Equal(typeof(Pv2000ProM).GetProperties().Length, CopyServices.FindDifference(null, edited).Count);
            Assert.Throws<Exception>(() => CopyServices.FindDifference(original, null));
        }

        [Fact]
        public void CopySourceToTagetCopiesByNameAndFailsOnAMissingName()
        {
            var target = (Source)CopyServices.CopySourceToTaget<Source>(new Source { Name = "PH1000" });
            Assert.Equal("PH1000", target.Name);
            // A source of an unrelated type makes the copy throw InvalidOperationException instead
            // of leaving Name unset.
            Assert.Throws<InvalidOperationException>(() => CopyServices.CopySourceToTaget<Source>(new Pv2000ProM()));
        }
    }
}
