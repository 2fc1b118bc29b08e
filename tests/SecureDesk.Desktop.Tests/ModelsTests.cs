/*
 * Checks that the desktop models bind server JSON for list results, licenses, reaction groups and
 * token refresh replies. Most shapes are read with Web options, while reaction groups and refresh
 * results are read with default options to confirm their keys bind without a naming policy.
 */
using System.Text.Json;
using Xunit;

namespace SecureDesk.Desktop.Tests;

public class ModelsTests
{
    /// <summary>
    /// JsonSerializerDefaults.Web matches the server's camelCase keys case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    [Fact]
    public void ServerJson_BindsToShapes()
    {
        var licenses = JsonSerializer.Deserialize<LicenseListResult>(
            "{\"items\":[{\"id\":\"l1\",\"licenseType\":\"pro\",\"totalQuantity\":5,\"usedQuantity\":2,\"status\":\"active\",\"expiresAt\":\"2027-01-01T00:00:00Z\"}]}", Web)!;
        var license = Assert.Single(licenses.Items!);
        Assert.Equal(("l1", "pro", 5, 2, "active"), (license.Id, license.LicenseType, license.TotalQuantity, license.UsedQuantity, license.Status));
        Assert.Equal(2027, license.ExpiresAt!.Value.Year);

        Assert.Equal("c1", Assert.Single(JsonSerializer.Deserialize<ContactListResult>("{\"items\":[{\"id\":\"c1\"}]}", Web)!.Items!).Id);
        Assert.Equal("v1", Assert.Single(JsonSerializer.Deserialize<ConversationListResult>("{\"items\":[{\"id\":\"v1\"}]}", Web)!.Items!).Id);

        // This is read with default options, so the snake_case keys must bind without any naming
        // policy.
        var token = JsonSerializer.Deserialize<RefreshResult>("{\"access_token\":\"a\",\"refresh_token\":\"r\",\"expires_in\":3600}")!;
        Assert.Equal(("a", "r", 3600), (token.AccessToken, token.RefreshToken, token.ExpiresIn));
    }

    [Fact]
    public void ReactionGroup_BindsLowercaseNamesWithoutNamingOptions()
    {
        // Count is taken as sent, not derived from UserIds.
        var group = JsonSerializer.Deserialize<ReactionGroupDto>("{\"emoji\":\"👍\",\"count\":3,\"userIds\":[\"u1\"]}")!;
        Assert.Equal(("👍", 3, "u1"), (group.Emoji, group.Count, Assert.Single(group.UserIds)));
    }

    [Fact]
    public void MissingFields_KeepTheirDefaults()
    {
        // Absent keys leave Items null rather than an empty list, so callers must handle null.
        Assert.Null(JsonSerializer.Deserialize<LicenseListResult>("{}", Web)!.Items);
        Assert.Null(JsonSerializer.Deserialize<ContactListResult>("{\"total\":0}", Web)!.Items);
        var token = JsonSerializer.Deserialize<RefreshResult>("{\"access_token\":\"a\"}")!;
        // A missing expires_in leaves 0 and a missing refresh_token leaves null.
        Assert.Equal(0, token.ExpiresIn);
        Assert.Null(token.RefreshToken);
    }
}
