/*
 * Round-trips one reading of each of three kinds through its data store. Each test deletes every
 * stored row, creates one reading and reads it back as the single row with its fields intact. It
 * then deletes again and expects an empty store. Starting with Delete keeps rows left by an
 * earlier run from breaking Assert.Single.
 */
using System;
using DSL;
using Model;
using Xunit;

namespace Tests
{
    [Collection("Database")]
    public class DslStoreTests
    {
        [Fact]
        public void Ph1000ReadingsAreStoredReadAndDeleted()
        {
            Ph1000Ds.Delete();
            // The 5 passed to the constructor is read back as InverterId.
            Ph1000Ds.Create(new Ph1000Model(1, 5) { SerialNumber = "000010000200003", BatteryLowVoltage = 44.5, RecordTime = DateTime.Now });
            var stored = Assert.Single(Ph1000Ds.Retrieve());
            Assert.Equal("000010000200003", stored.SerialNumber);
            Assert.Equal(44.5, stored.BatteryLowVoltage);
            Assert.Equal(5, stored.InverterId);
            Ph1000Ds.Delete();
            Assert.Empty(Ph1000Ds.Retrieve());
        }

        [Fact]
        public void Pv2000ProReadingsAreStoredReadAndDeleted()
        {
            Pv2000ProDs.Delete();
            Pv2000ProDs.Create(new Pv2000ProM { BatClassInt = 24, SystemAlarm = "Fan locked;", RecordTime = DateTime.Now });
            var stored = Assert.Single(Pv2000ProDs.Retrieve());
            Assert.Equal(24, stored.BatClassInt);
            Assert.Equal("Fan locked;", stored.SystemAlarm);
            Pv2000ProDs.Delete();
            Assert.Empty(Pv2000ProDs.Retrieve());
        }

        [Fact]
        public void Rs485ReadingsAreStoredReadAndDeleted()
        {
            Rs485DataServer.Delete();
            // AbsorbVoltage is stored as a string, so it must come back as 56.4 exactly, with no
            // numeric formatting.
            Rs485DataServer.Create(new Rs485ModelForParal { ChargerId = 2, MachineType = "18", AbsorbVoltage = "56.4", RecordTime = DateTime.Now });
            var stored = Assert.Single(Rs485DataServer.Retrieve());
            Assert.Equal(2, stored.ChargerId);
            Assert.Equal("56.4", stored.AbsorbVoltage);
            Rs485DataServer.Delete();
            Assert.Empty(Rs485DataServer.Retrieve());
        }
    }
}
