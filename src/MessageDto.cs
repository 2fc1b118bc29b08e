/*
 * Holds a chat message for WPF binding: deserialized fields sit beside JsonIgnore'd display
 * properties computed from them. The setters for Text, EditedAt, LiveReactions, ImagePreview,
 * WaveformBars and SenderAvatar notify for themselves and for the derived properties that read
 * them, so bindings refresh together. DecryptedText picks the shown text from Text or a
 * Base64-decoded Ciphertext, strips control characters, and turns file, image or voice JSON
 * metadata into a short label. The Text setter doesn't call ParseFileMetadata, so FileId and
 * FileName stay null until it is invoked. CurrentUserId raises no notification, so IsMine and the
 * bubble properties don't refresh when it changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;

namespace SecureDesk.Desktop;

public class MessageDto : INotifyPropertyChanged
{
    /// <summary>
    /// Starts as "sent"; because DeliveryStatus is JsonIgnore'd, the payload never sets it.
    /// </summary>
    private string _deliveryStatus = "sent";
    public string? Id { get; set; }
    public string? SenderId { get; set; }
    public string? SenderName { get; set; }
    public string? Ciphertext { get; set; }
    private string? _text;

    public string? Text
    {
        get => _text;
        set
        {
            // An equal value returns early so no redundant notifications fire; DecryptedText is
            // raised too because it is computed from Text.
            if (_text == value) return;
            _text = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DecryptedText)));
        }
    }
    public string? MessageType { get; set; }
    public DateTime? CreatedAt { get; set; }
    public string? ReplyToId { get; set; }
    public string? ReplyToText { get; set; }
    public string? ReplyToSenderName { get; set; }
    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasReply => !string.IsNullOrEmpty(ReplyToId);
    /// <summary>
    /// Reply text longer than 50 chars is cut to 50 plus "…", e.g. a 60-char reply shows its first
    /// 50 chars; a null sender name shows "...".
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string ReplyPreview => HasReply ? $"↩ {ReplyToSenderName ?? "..."}: {(ReplyToText?.Length > 50 ? ReplyToText.Substring(0, 50) + "…" : ReplyToText ?? "")}" : "";
    public List<ReactionGroupDto>? Reactions { get; set; }
    /// <summary>
    /// Runtime override for the deserialized Reactions list; LiveReactions prefers it, falls back
    /// to Reactions, then to a new empty list that is not stored.
    /// </summary>
    private List<ReactionGroupDto>? _reactionsMutable;
    [System.Text.Json.Serialization.JsonIgnore]
    public List<ReactionGroupDto> LiveReactions
    {
        get => _reactionsMutable ?? Reactions ?? new List<ReactionGroupDto>();
        set
        {
            // No equality check here, so every assignment notifies, including ReactionsDisplay and
            // HasReactions, which read LiveReactions.
            _reactionsMutable = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LiveReactions)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ReactionsDisplay)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasReactions)));
        }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasReactions => LiveReactions.Count > 0;
    /// <summary>
    /// Groups are joined with two spaces, e.g. 👍×2 and ❤️×1 give "👍 2  ❤️ 1"; no reactions give "".
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string ReactionsDisplay => string.Join("  ", LiveReactions.Select(r => $"{r.Emoji} {r.Count}"));
    private DateTime? _editedAt;
    public DateTime? EditedAt
    {
        get => _editedAt;
        set
        {
            // Same pattern as Text: unchanged values return early, and IsEdited and EditedLabel
            // are raised because they read EditedAt.
            if (_editedAt == value) return;
            _editedAt = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EditedAt)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEdited)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(EditedLabel)));
        }
    }
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsEdited => EditedAt.HasValue;
    [System.Text.Json.Serialization.JsonIgnore]
    public string EditedLabel => IsEdited ? "(editado)" : "";
    [System.Text.Json.Serialization.JsonIgnore]
    public string? CurrentUserId { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public string DeliveryStatus
    {
        get => _deliveryStatus;
        set
        {
            if (_deliveryStatus == value) return;
            _deliveryStatus = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DeliveryStatus)));
        }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public string? FileId { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public string? FileName { get; set; }

    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsImageMessage => MessageType == "image";

    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsVoiceMessage => MessageType == "voice";

    /// <summary>
    /// Image and voice also count as file messages, so this overlaps IsImageMessage and
    /// IsVoiceMessage.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsFileMessage => MessageType == "file" || MessageType == "image" || MessageType == "voice";

    /// <summary>
    /// A null or empty type is treated as plain text.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsTextMessage => string.IsNullOrEmpty(MessageType) || MessageType == "text";

    private System.Windows.Media.Imaging.BitmapImage? _imagePreview;

    [System.Text.Json.Serialization.JsonIgnore]
    public System.Windows.Media.Imaging.BitmapImage? ImagePreview
    {
        get => _imagePreview;
        // Notifies on every assignment, even with the same bitmap.
        set { _imagePreview = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImagePreview))); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasImagePreview))); }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasImagePreview => _imagePreview != null;

    private List<double>? _waveformBars;

    [System.Text.Json.Serialization.JsonIgnore]
    public List<double>? WaveformBars
    {
        get => _waveformBars;
        set { _waveformBars = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(WaveformBars))); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasWaveform))); }
    }

    /// <summary>
    /// False both for null and for an empty list.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasWaveform => _waveformBars != null && _waveformBars.Count > 0;

    /// <summary>
    /// Takes the first char of up to two space-separated words, uppercased: "alpha beta gamma"
    /// gives "AB", "solo" gives "S", and a null or empty name gives "?"; an all-space name gives
    /// "".
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string SenderInitials => !string.IsNullOrEmpty(SenderName) ? string.Join("", SenderName.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => w[0])).ToUpperInvariant() : "?";

    private System.Windows.Media.Imaging.BitmapImage? _senderAvatar;

    [System.Text.Json.Serialization.JsonIgnore]
    public System.Windows.Media.Imaging.BitmapImage? SenderAvatar
    {
        get => _senderAvatar;
        set { _senderAvatar = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SenderAvatar))); PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasSenderAvatar))); }
    }

    [System.Text.Json.Serialization.JsonIgnore]
    public bool HasSenderAvatar => _senderAvatar != null;

    /// <summary>Reads fileId and fileName from the JSON metadata held in Text.</summary>
    public void ParseFileMetadata()
    {
        // Only these three types carry metadata; for any other type, FileId and FileName are left
        // unchanged.
        if (MessageType != "image" && MessageType != "file" && MessageType != "voice") return;
        if (string.IsNullOrEmpty(this.Text)) return;

        try
        {
            var text = this.Text;
            // Non-JSON text returns without touching FileId or FileName.
            if (!text.TrimStart().StartsWith("{")) return;

            // Malformed JSON, or a non-string fileId or fileName, throws and is swallowed; a key
            // that is missing sets its field to null.
            var doc = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(text);
            FileId = doc.TryGetProperty("fileId", out var f) ? f.GetString() : null;
            FileName = doc.TryGetProperty("fileName", out var n) ? n.GetString() : null;
        }
        catch { }
    }

    /// <summary>
    /// Returns the message text trying multiple sources:
    /// 1. Text — standard field
    /// 2. Ciphertext → Base64 decode when Text is empty
    /// For image/file/voice messages with JSON metadata, returns a friendly description.
    /// </summary>
    public string DecryptedText
    {
        get
        {
            // Start with the plain text
            var text = Text;

            // If Text is empty/null, try decoding Ciphertext (Base64 → UTF-8).
            if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(Ciphertext))
            {
                try
                {
                    // Invalid Base64 throws here and the catch shows the raw Ciphertext instead.
                    var bytes = Convert.FromBase64String(Ciphertext);
                    var decoded = System.Text.Encoding.UTF8.GetString(bytes);
                    // Accept any valid printable text (no control chars)
                    if (!decoded.Any(c => c < 0x20 && c != '\n' && c != '\r' && c != '\t') &&
                        !decoded.Contains('\uFFFD'))
                    {
                        text = decoded;
                    }
                    else
                    {
                        // Decoded bytes that contain control chars or U+FFFD (what invalid UTF-8
                        // decodes to) fall back to the raw Base64 string.
                        text = Ciphertext;
                    }
                }
                catch { text = Ciphertext; }
            }

            // Both sources empty gives an empty string, not the placeholder.
            if (string.IsNullOrEmpty(text)) return "";

            // Remove control characters and replacement chars before display
            text = SanitizeForDisplay(text);
            // Text made only of stripped characters or whitespace shows a fixed placeholder.
            if (string.IsNullOrWhiteSpace(text)) return "[mensaje no disponible]";

            // For file/image/voice messages, build friendly display text
            if ((MessageType == "image" || MessageType == "file" || MessageType == "voice")
                && text.TrimStart().StartsWith("{"))
            {
                try
                {
                    // GetProperty throws when fileName or fileSize is missing, and GetInt64 throws
                    // on a non-number; the catch then falls through to show the sanitized JSON.
                    var d = System.Text.Json.JsonSerializer.Deserialize<System.Text.Json.JsonElement>(text);
                    // A JSON null fileName falls back to a default name.
                    var fn = d.GetProperty("fileName").GetString() ?? "archivo";
                    var fs = d.GetProperty("fileSize").GetInt64();
                    var isImg = d.TryGetProperty("isImage", out var ii) && ii.GetBoolean();
                    var isAud = d.TryGetProperty("isAudio", out var ia) && ia.GetBoolean();

                    // The lowercased extension picks the icon, so "report.PDF" matches ".pdf"; the
                    // isImage flag overrides the extension, and unknown extensions get a
                    // paperclip.
                    var ext = Path.GetExtension(fn).ToLower();

                    // Voice note
                    if (isAud || MessageType == "voice")
                    {
                        // Duration treats 32000 bytes as one second, using integer division:
                        // 1,000,000 bytes gives 31 s, shown as "00:31".
                        var audioDurSec = fs / 32000L;
                        return $"🎙️ Nota de voz ({audioDurSec / 60:D2}:{audioDurSec % 60:D2})\n\n▶️ Clic para reproducir";
                    }

                    // File type emoji
                    var emoji = isImg ? "🖼️" : ext switch
                    {
                        ".pdf" => "📄",
                        ".doc" or ".docx" => "📝",
                        ".xls" or ".xlsx" => "📊",
                        ".ppt" or ".pptx" => "📊",
                        ".txt" or ".csv" => "📝",
                        ".zip" or ".rar" or ".7z" => "📦",
                        ".mp3" => "🎵",
                        ".mov" or ".mp4" => "🎬",
                        _ => "📎"
                    };

                    // File size
                    var size = fs < 1024 ? $"{fs} B" :
                               fs < 1048576 ? $"{fs / 1024.0:F1} KB" :
                               $"{fs / 1048576.0:F1} MB";

                    // Size examples: 512 gives "512 B", 1536 gives "1.5 KB", 3,145,728 gives "3.0
                    // MB"; images get one line, other files add a download hint.
                    return isImg
                        ? $"{emoji} {fn} ({size})"
                        : $"{emoji} {fn}\n({size})\n\n💾 Clic para descargar";
                }
                catch { }
            }

            // Non-file types, and text that doesn't start with "{", are shown sanitized as they
            // are.
            return text;
        }
    }

    /// <summary>
    /// Sanitize text for display.
    /// Removes control characters and replacement characters.
    /// Preserves newlines, carriage returns and tabs.
    /// </summary>
    private static string SanitizeForDisplay(string input)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(input)) return input;

        var sb = new System.Text.StringBuilder(input.Length);
        foreach (var c in input)
        {
            // U+FFFD = replacement character (encoding mismatch indicator)
            if (c == '\uFFFD') continue;

            // Control characters: remove except newline (0x0A), CR (0x0D), tab (0x09)
            if (c < 0x0020)
            {
                // Only chars below 0x20 are checked, so LF, CR and tab stay and chars from 0x20
                // upward pass through.
                if (c == 0x000A || c == 0x000D || c == 0x0009) sb.Append(c);
            }
            else
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Two nulls compare equal, so a message without SenderId counts as mine while CurrentUserId is
    /// unset.
    /// </summary>
    public bool IsMine => SenderId == CurrentUserId;

    public bool IsNotMine => !IsMine;

    public HorizontalAlignment BubbleAlignment => IsMine ? HorizontalAlignment.Right : HorizontalAlignment.Left;

    /// <summary>
    /// A new brush is built on every read: a 45° gradient for own messages, a solid fill for
    /// others.
    /// </summary>
    public System.Windows.Media.Brush BubbleBackground => IsMine
        ? new System.Windows.Media.LinearGradientBrush(
            System.Windows.Media.Color.FromRgb(0x3b, 0x6f, 0xd4),
            System.Windows.Media.Color.FromRgb(0x4f, 0x8c, 0xff), 45)
        : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1a, 0x23, 0x32));

    /// <summary>
    /// A null CreatedAt gives ""; ToLocalTime treats a value of Unspecified kind as UTC.
    /// </summary>
    public string TimeDisplay => CreatedAt?.ToLocalTime().ToString("HH:mm") ?? "";

    public event PropertyChangedEventHandler? PropertyChanged;
}
