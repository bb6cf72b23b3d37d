/*
 * Checks that JsonHelper turns an array into a JSON object whose single Items field holds it,
 * compact or pretty-printed, and reads it back.
 */
using Xunit;

public class JsonHelperTests
{
    [Fact]
    public void ArrayGoesThroughAnItemsWrapperAndBack()
    {
        int[] values = { 3, 1, 4 };

        string json = JsonHelper.ToJson(values);
        Assert.Equal("{\"Items\":[3,1,4]}", json);
        Assert.Equal(values, JsonHelper.FromJson<int>(json));

        string pretty = JsonHelper.ToJson(new[] { "a", "b" }, true);
        Assert.Contains("\n", pretty);
        Assert.Equal(new[] { "a", "b" }, JsonHelper.FromJson<string>(pretty));
    }
}
