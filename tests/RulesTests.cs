/*
 * Tests that IsNearCardsNames accepts ranks one apart, wraps the ace between king and two, and
 * matches a joker with a five. Parallel runs are off for all tests because sessions share
 * Globals.gGameApp.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class RulesTests
{
    [Fact]
    public void CardsMatchOneRankApartWithAceBetweenKingAndTwo()
    {
        Assert.True(CommonFunctions.IsNearCardsNames("7", "8"));
        Assert.True(CommonFunctions.IsNearCardsNames("queen", "jack"));
        Assert.True(CommonFunctions.IsNearCardsNames("ace", "king"));
        Assert.True(CommonFunctions.IsNearCardsNames("2", "ace"));
        Assert.True(CommonFunctions.IsNearCardsNames("joker", "5"));
        Assert.False(CommonFunctions.IsNearCardsNames("7", "9"));
        // The wrap covers only ace, so king and two stay two ranks apart.
        Assert.False(CommonFunctions.IsNearCardsNames("king", "2"));
        Assert.False(CommonFunctions.IsNearCardsNames("5", "5"));
    }
}
