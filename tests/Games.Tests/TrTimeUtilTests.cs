/*
 * Checks that TrTimeUtil reads Beijing time as UTC plus eight hours and that its date matches that
 * time's date. It also checks that converting an afternoon UTC time rolls over to the next day,
 * while DateTime.MaxValue comes back unchanged.
 */
using System;
using TrProject.Utils;
using Xunit;

public class TrTimeUtilTests
{
    [Fact]
    public void BeijingTimeIsUtcPlusEightHours()
    {
        var before = DateTime.UtcNow.AddHours(8);
        var beijing = TrTimeUtil.GetBeijingTime();
        // Bracketing the call between two UTC+8 readings allows for the clock moving during the
        // call.
        Assert.InRange(beijing, before, DateTime.UtcNow.AddHours(8));
        Assert.Equal(TrTimeUtil.GetBeijingTime().Date, TrTimeUtil.GetBeijingDate());
    }

    [Fact]
    public void ConversionCrossesMidnightAndKeepsTheInputWhereItCannotShift()
    {
        var utc = new DateTime(2026, 3, 1, 16, 30, 0, DateTimeKind.Utc);
        // 16:30 UTC plus 8 hours is 00:30 on the next day.
        Assert.Equal(new DateTime(2026, 3, 2, 0, 30, 0), TrTimeUtil.ToBeijingTime(utc));
        Assert.Equal(DateTime.MaxValue, TrTimeUtil.ToBeijingTime(DateTime.MaxValue));
    }
}
