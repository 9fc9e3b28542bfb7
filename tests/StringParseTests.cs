/*
 * Checks that numbers are read from display text, both as extension calls and as static calls.
 */
using System;
using Infrastructure.Services;
using Xunit;

namespace Tests
{
    public class StringParseTests
    {
        [Fact]
        public void NumbersAreTakenFromTheDisplayText()
        {
            Assert.Equal(10.5, "10.5 V".GetNumFromString());
            Assert.Equal(20, StringParse.GetNumFromString("20A"));
            Assert.Equal(0, "Enable".GetNumFromString());
            Assert.Equal(Tuple.Create(true, 230), "230V".GetNum(1));
            // GetNum scales by its second argument: 10.5 times 10 gives 105, paired with a success
            // flag.
            Assert.Equal(Tuple.Create(true, 105), StringParse.GetNum("10.5 V", 10));
            Assert.Equal(Tuple.Create(false, 0), "".GetNum(1));
        }
    }
}
