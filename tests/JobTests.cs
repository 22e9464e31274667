using UnityEngine;
using Xunit;

public class JobTests
{
    [Fact]
    public void DayClockRollsOverToDayTwo()
    {
        Commands game = Play.Start();
        game.Do("click Start", "wait 2");
        Assert.Equal("Day 1 - 09:00 AM", Play.Text("Timer"));
        game.Do("wait 45");
        Assert.Equal("Day 1 - 01:00 PM", Play.Text("Timer"));
        game.Do("wait 45");
        Assert.StartsWith("Day 2 - 09:", Play.Text("Timer"));
    }
}
