/*
 * Tests MessageDto, the chat message model whose computed properties turn stored fields into what
 * a message bubble shows. Most tests set a few fields and read one derived property, so each
 * assertion fixes one display rule. Attachment tests put metadata JSON in Text and choose the
 * branch through MessageType. The last test checks the exact order of PropertyChanged names, so
 * derived properties must be announced right after the field they depend on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Xunit;

namespace SecureDesk.Desktop.Tests;

public class MessageDtoTests
{
    /// <summary>
    /// Builds Base64 ciphertext from UTF-8 text so decoding tests can round-trip non-ASCII
    /// characters such as ¿ and é.
    /// </summary>
    private static string B64(string s) => Convert.ToBase64String(Encoding.UTF8.GetBytes(s));

    /// <summary>
    /// Attachment messages carry their metadata as JSON in Text, and MessageType decides whether
    /// that JSON is read.
    /// </summary>
    private static MessageDto Attachment(string type, string json) => new() { MessageType = type, Text = json };

    [Fact]
    public void DecryptedText_PrefersTextThenDecodesCiphertext()
    {
        // When both are set, Text wins and Ciphertext is ignored; with neither set the result is
        // an empty string, not a placeholder.
        Assert.Equal("hola", new MessageDto { Text = "hola", Ciphertext = B64("otro") }.DecryptedText);
        Assert.Equal("¿qué tal?", new MessageDto { Ciphertext = B64("¿qué tal?") }.DecryptedText);
        Assert.Equal("", new MessageDto().DecryptedText);
    }

    [Fact]
    public void DecryptedText_FallsBackToRawCiphertextAndCleansControlCharacters()
    {
        // Not Base64, control characters, invalid UTF-8: the raw ciphertext is shown.
        Assert.Equal("no-es-base64!", new MessageDto { Ciphertext = "no-es-base64!" }.DecryptedText);
        var control = Convert.ToBase64String(new byte[] { 1, 2, 3 });
        Assert.Equal(control, new MessageDto { Ciphertext = control }.DecryptedText);
        var invalid = Convert.ToBase64String(new byte[] { 0x68, 0xff, 0xfe });
        Assert.Equal(invalid, new MessageDto { Ciphertext = invalid }.DecryptedText);

        // Control and replacement characters go; newline, CR and tab stay.
        Assert.Equal("a\tb\r\nc", new MessageDto { Text = "a\u0001\tb\r\n\uFFFDc\u001f" }.DecryptedText);
        // When cleaning leaves nothing, or only whitespace, a fixed placeholder replaces the text.
        Assert.Equal("[mensaje no disponible]", new MessageDto { Text = "\u0002\uFFFD" }.DecryptedText);
        Assert.Equal("[mensaje no disponible]", new MessageDto { Text = "   " }.DecryptedText);
    }

    [Fact]
    public void DecryptedText_DescribesAttachments()
    {
        // The invariant culture fixes the decimal separator, so sizes format as 2.0 KB rather than
        // with a comma.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The durations fit 32000 bytes per second: 2880000 / 32000 = 90 s, shown as 01:30.
        Assert.Equal("🎙️ Nota de voz (01:30)\n\n▶️ Clic para reproducir",
            Attachment("voice", "{\"fileName\":\"nota.ogg\",\"fileSize\":2880000}").DecryptedText);
        // 2048 bytes is exactly 2 KB, shown with one decimal; the uppercase PDF extension still
        // selects the document icon.
        Assert.Equal("📄 informe.PDF\n(2.0 KB)\n\n💾 Clic para descargar",
            Attachment("file", "{\"fileName\":\"informe.PDF\",\"fileSize\":2048}").DecryptedText);
        // Images get a single-line summary with no click hint, and 500 bytes stays in plain bytes.
        Assert.Equal("🖼️ foto.png (500 B)",
            Attachment("image", "{\"fileName\":\"foto.png\",\"fileSize\":500,\"isImage\":true}").DecryptedText);
    }

    [Fact]
    public void DecryptedText_AttachmentBranches()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // An audio file sent as a file is still a voice note.
        Assert.StartsWith("🎙️ Nota de voz (00:01)",
            Attachment("file", "{\"fileName\":\"a.mp3\",\"fileSize\":32000,\"isAudio\":true}").DecryptedText);
        // 3145728 = 3 × 1024 × 1024, so the size shows as 3.0 MB, and .zip picks the archive icon.
        Assert.Equal("📦 datos.zip\n(3.0 MB)\n\n💾 Clic para descargar",
            Attachment("file", "{\"fileName\":\"datos.zip\",\"fileSize\":3145728}").DecryptedText);
        // 1023 is one below a kilobyte, so it stays in bytes, and an unrecognised extension falls
        // back to the paperclip.
        Assert.Equal("📎 x.bin\n(1023 B)\n\n💾 Clic para descargar",
            Attachment("file", "{\"fileName\":\"x.bin\",\"fileSize\":1023}").DecryptedText);

        // Missing fileSize, or a text message: the JSON is shown as it is.
        const string noSize = "{\"fileName\":\"x.pdf\"}";
        // Without fileSize no summary is built and the raw JSON passes through unchanged.
        Assert.Equal(noSize, Attachment("file", noSize).DecryptedText);
        const string json = "{\"fileName\":\"x.pdf\",\"fileSize\":10}";
        Assert.Equal(json, Attachment("text", json).DecryptedText);
    }

    [Fact]
    public void ParseFileMetadata_ReadsIdsOnlyFromAttachmentJson()
    {
        var file = Attachment("file", "{\"fileId\":\"f1\",\"fileName\":\"a.pdf\",\"fileSize\":1}");
        file.ParseFileMetadata();
        // The explicit call copies fileId and fileName out of the JSON into their own properties.
        Assert.Equal(("f1", "a.pdf"), (file.FileId, file.FileName));

        var text = Attachment("text", "{\"fileId\":\"f1\",\"fileName\":\"a.pdf\"}");
        text.ParseFileMetadata();
        var notJson = Attachment("image", "foto");
        notJson.ParseFileMetadata();
        var broken = Attachment("voice", "{\"fileId\":");
        broken.ParseFileMetadata();
        // A text type, non-JSON content and truncated JSON all leave both properties null instead
        // of throwing; the ?? checks FileId and FileName together.
        Assert.All(new[] { text, notJson, broken }, m => Assert.Null(m.FileId ?? m.FileName));

        var noName = Attachment("image", "{\"fileId\":\"f2\"}");
        noName.ParseFileMetadata();
        Assert.Equal(("f2", (string?)null), (noName.FileId, noName.FileName));
    }

    [Fact]
    public void MessageTypes_Classify()
    {
        Assert.True(new MessageDto().IsTextMessage);
        Assert.True(new MessageDto { MessageType = "text" }.IsTextMessage);
        var image = new MessageDto { MessageType = "image" };
        // Image and voice messages are also file messages, so a check on IsFileMessage catches
        // them too.
        Assert.True(image.IsImageMessage && image.IsFileMessage && !image.IsVoiceMessage && !image.IsTextMessage);
        var voice = new MessageDto { MessageType = "voice" };
        Assert.True(voice.IsVoiceMessage && voice.IsFileMessage && !voice.IsImageMessage);
        Assert.True(new MessageDto { MessageType = "file" }.IsFileMessage);
    }

    [Fact]
    public void BubbleDetails_FollowTheirFields()
    {
        // Initials come from the first two words, upper-cased: ana maria lopez gives AM. A missing
        // name gives ?, but a blank one gives an empty string.
        Assert.Equal("AM", new MessageDto { SenderName = "ana maria lopez" }.SenderInitials);
        Assert.Equal("?", new MessageDto().SenderInitials);
        Assert.Equal("", new MessageDto { SenderName = "   " }.SenderInitials);

        // Without ReplyToId there is no preview even if ReplyToText is set, and an unknown sender
        // shows as ....
        Assert.Equal("", new MessageDto { ReplyToText = "sin id" }.ReplyPreview);
        Assert.Equal("↩ ...: corto", new MessageDto { ReplyToId = "r", ReplyToText = "corto" }.ReplyPreview);
        var long50 = new string('x', 50);
        // Reply text over 50 characters is cut to 50 and ends with an ellipsis: 51 characters in,
        // 50 x plus … out.
        Assert.Equal($"↩ Ana: {long50}…", new MessageDto { ReplyToId = "r", ReplyToSenderName = "Ana", ReplyToText = long50 + "y" }.ReplyPreview);

        var m = new MessageDto { Reactions = new() { new ReactionGroupDto { Emoji = "👍", Count = 2 } } };
        Assert.Equal("👍 2", m.ReactionsDisplay);
        // Once LiveReactions is set it overrides Reactions; each group shows as emoji and count,
        // joined by two spaces.
        m.LiveReactions = new() { new ReactionGroupDto { Emoji = "👍", Count = 3 }, new ReactionGroupDto { Emoji = "❤️", Count = 1 } };
        Assert.Equal("👍 3  ❤️ 1", m.ReactionsDisplay);
        Assert.False(new MessageDto().HasReactions);

        Assert.Equal("", m.EditedLabel);
        m.EditedAt = DateTime.UtcNow;
        Assert.Equal("(editado)", m.EditedLabel);

        Assert.Equal("sent", m.DeliveryStatus);
        m.WaveformBars = new List<double>();
        // An empty bar list counts as no waveform; one bar is enough.
        Assert.False(m.HasWaveform);
        m.WaveformBars = new List<double> { 0.5 };
        Assert.True(m.HasWaveform);

        Assert.Equal("", m.TimeDisplay);
        var created = new DateTime(2026, 1, 2, 15, 4, 0, DateTimeKind.Utc);
        // TimeDisplay uses local time, so the expected value is converted the same way to stay
        // independent of the machine's time zone.
        Assert.Equal(created.ToLocalTime().ToString("HH:mm"), new MessageDto { CreatedAt = created }.TimeDisplay);

        Assert.True(new MessageDto().IsMine);
        var theirs = new MessageDto { SenderId = "b", CurrentUserId = "a" };
        Assert.True(theirs.IsNotMine && !theirs.IsMine);
    }

    [Fact]
    public void Setters_RaiseChangesForDerivedProperties()
    {
        var m = new MessageDto();
        var raised = new List<string?>();
        m.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        m.Text = "a";
        // Assigning an equal value raises nothing, as does setting DeliveryStatus to its default
        // of sent below.
        m.Text = "a";
        m.LiveReactions = new();
        m.EditedAt = DateTime.UtcNow;
        m.DeliveryStatus = "sent";
        m.DeliveryStatus = "read";
        m.WaveformBars = new() { 1 };

        // Each field's name comes first, followed by the derived properties it feeds;
        // DeliveryStatus announces no derived names.
        Assert.Equal(new[]
        {
            "Text", "DecryptedText",
            "LiveReactions", "ReactionsDisplay", "HasReactions",
            "EditedAt", "IsEdited", "EditedLabel",
            "DeliveryStatus",
            "WaveformBars", "HasWaveform",
        }, raised);
    }
}
