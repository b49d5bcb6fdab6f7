/*
 * Checks MsiCleaner's conversion between a GUID and the packed 32-character registry form in both
 * directions, and that malformed packed input yields an empty string.
 */
namespace CleanUpInstallation.Tests;

public class PackedGuidTests
{
    [Fact]
    public void ConvertsBothWays()
    {
        Assert.Equal("04D1AB8179604E44398811FA9C13FCC2", MsiCleaner.ConvertToRegistryFormat(new Guid("18ba1d40-0697-44e4-9388-11afc931cf2c")));
        Assert.Equal("18BA1D40-0697-44E4-9388-11AFC931CF2C", MsiCleaner.ConvertFromRegistryFormat("04D1AB8179604E44398811FA9C13FCC2"));
    }

    /// <summary>
    /// Null, empty, one character short, and non-hex input.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("04D1AB8179604E44398811FA9C13FCC")]
    [InlineData("04D1AB8179604E44398811FA9C13FCZZ")]
    public void BadPackedInputGivesAnEmptyString(string? packed)
    {
        Assert.Equal("", MsiCleaner.ConvertFromRegistryFormat(packed!));
    }
}
