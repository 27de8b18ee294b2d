/*
 * Checks the letter and stroke lookups on sample characters, including ones found in no range.
 */
using SortAndInitial;
using Xunit;

public class ChineseHelperTests
{
    /// <summary>
    /// A character in no letter set, such as 'x', is expected to give a space.
    /// </summary>
    [Theory]
    [InlineData('澳', 'A')]
    [InlineData('芭', 'B')]
    [InlineData('座', 'Z')]
    [InlineData('x', ' ')]
    public void InitialAlphabetComesFromTheRangeOfTheCharacter(char c, char initial)
    {
        Assert.Equal(initial, ChineseHelper.GetInitialAlphabet(c));
    }

    /// <summary>
    /// '国' is expected to give -1, the result for a character in no stroke set.
    /// </summary>
    [Theory]
    [InlineData('一', 1)]
    [InlineData('籲', 32)]
    [InlineData('乂', 2)]
    [InlineData('龘', 48)]
    [InlineData('国', -1)]
    public void InitialStrokeComesFromTheRangeOfTheCharacter(char c, int strokes)
    {
        Assert.Equal(strokes, ChineseHelper.GetInitialStroke(c));
    }
}
