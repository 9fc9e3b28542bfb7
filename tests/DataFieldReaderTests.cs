/*
 * Reads limits from the limits file shipped with the program. For Rs485, AbsorbVoltage lies
 * between 48 and 64. An unknown field name or device kind throws InvalidOperationException instead
 * of giving a default.
 */
using System;
using Infrastructure.Services;
using Xunit;

namespace Tests
{
    public class DataFieldReaderTests
    {
        [Fact]
        public void LimitsAreReadFromTheShippedFile()
        {
            Assert.Equal(48, DataFieldReader.GetXmlData("Rs485", FieldsScop.AbsoluteMin, "AbsorbVoltage"));
            Assert.Equal(64, DataFieldReader.GetXmlData("Rs485", FieldsScop.AbsoluteMax, "AbsorbVoltage"));
            Assert.Throws<InvalidOperationException>(() => DataFieldReader.GetXmlData("Rs485", FieldsScop.AbsoluteMax, "Unknown"));
            Assert.Throws<InvalidOperationException>(() => DataFieldReader.GetXmlData("Unknown", FieldsScop.AbsoluteMax, "AbsorbVoltage"));
        }
    }
}
