/*
 * Checks that ShuffleArray keeps the same 50 elements, repeats for the same seed, and gives a
 * different order for seed 8 than for seed 7 and than the unshuffled order.
 */
using System.Linq;
using Xunit;

public class HelperMethodsTests
{
    [Fact]
    public void ShuffleKeepsEveryElementAndRepeatsForTheSameSeed()
    {
        int[] first = Enumerable.Range(0, 50).ToArray();
        int[] second = Enumerable.Range(0, 50).ToArray();
        int[] other = Enumerable.Range(0, 50).ToArray();

        HelperMethods.ShuffleArray(new System.Random(7), first);
        HelperMethods.ShuffleArray(new System.Random(7), second);
        HelperMethods.ShuffleArray(new System.Random(8), other);

        Assert.Equal(Enumerable.Range(0, 50), first.OrderBy(n => n));
        Assert.Equal(first, second);
        Assert.NotEqual(first, other);
        Assert.NotEqual(Enumerable.Range(0, 50), first);
    }
}
