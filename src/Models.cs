/*
 * Plain data shapes for JSON payloads: license, contact and conversation records, per-emoji
 * reaction groups, list wrappers each holding an optional Items list, and a token-refresh reply.
 * Properties without attributes follow the serializer's naming options, while ReactionGroupDto and
 * RefreshResult pin their JSON names.
 */
using System;
using System.Collections.Generic;

namespace SecureDesk.Desktop;

public class LicenseDto
{
    public string? Id { get; set; }
    public string? LicenseType { get; set; }
    /// <summary>
    /// Both quantities are 0 when the key is absent.
    /// </summary>
    public int TotalQuantity { get; set; }
    public int UsedQuantity { get; set; }
    public string? Status { get; set; }
    public DateTime? StartsAt { get; set; }
    public DateTime? ExpiresAt { get; set; }
}
public class ContactDto
{
    public string? Id { get; set; }
}
public class ConversationDto
{
    public string? Id { get; set; }
}
public class ReactionGroupDto
{
    /// <summary>
    /// Emoji and UserIds start non-null, so an absent key leaves "" or an empty list.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("emoji")] public string Emoji { get; set; } = "";
    [System.Text.Json.Serialization.JsonPropertyName("count")] public int Count { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("userIds")] public List<string> UserIds { get; set; } = new();
}
public class ContactListResult { public List<ContactDto>? Items { get; set; } }
public class ConversationListResult { public List<ConversationDto>? Items { get; set; } }
public class MessageListResult { public List<MessageDto>? Items { get; set; } }
public class LicenseListResult { public List<LicenseDto>? Items { get; set; } }
public class RefreshResult
{
    /// <summary>
    /// Snake_case names match the token reply; ExpiresIn stays 0 when the key is absent.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("access_token")] public string? AccessToken { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("refresh_token")] public string? RefreshToken { get; set; }
    [System.Text.Json.Serialization.JsonPropertyName("expires_in")] public int ExpiresIn { get; set; }
}
