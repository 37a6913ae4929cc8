/*
 * Tests TSTConfig's logging. Messages raised elsewhere, here by SignerImp.SetSigner, go to the
 * configured log file and also collect in a buffer that GetMessages drains. The first GetMessages
 * call empties whatever earlier tests left in it.
 */
using com.renterix;
using Xunit;

namespace Security.Tests;

[Collection("pki")]
public class ConfigTests(Pki pki) : IDisposable
{
    readonly string dir = Directory.CreateTempSubdirectory("config").FullName;

    [Fact]
    public void LogsMessagesAndHandsThemOut()
    {
        ITSTConfig config = new TSTConfig();
        string log = Path.Combine(dir, "security.log"), copy = Path.Combine(dir, "copy.log");
        config.GetMessages();
        config.SetLogConfiguration(log, 1);

        new SignerImp().SetSigner(pki.SignerCN, "SHA1");

        string[] lines = File.ReadAllLines(log);
        Assert.Contains(lines, l => l.Contains("SignerImp.SetSigner 100017: " + pki.SignerCN + ", SHA1"));
        string[] messages = config.GetMessages().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Contains("100017: " + pki.SignerCN + ", SHA1", messages);
        Assert.Equal("", config.GetMessages());

        // After a reset with a copy path, the copy equals the log, and the following SetSigner
        // call adds a line to neither file.
        config.ResetLogConfiguration(copy);
        new SignerImp().SetSigner(pki.SignerCN, "SHA1");
        Assert.Equal(lines, File.ReadAllLines(copy));
        Assert.Equal(lines, File.ReadAllLines(log));
    }

    [Fact]
    public void LogStartsAnewAtItsMaximumSize()
    {
        ITSTConfig config = new TSTConfig();
        string log = Path.Combine(dir, "small.log");
        // With a 600-byte maximum, ten logged calls leave a file of at most 1000 bytes, so the log
        // restarted instead of growing past the limit.
        config.SetLogConfiguration(log, 1, 600L);

        for (int i = 0; i < 10; i++) new SignerImp().SetSigner(pki.SignerCN, "SHA1");
        config.ResetLogConfiguration();

        Assert.InRange(new FileInfo(log).Length, 1, 1000);
    }

    public void Dispose() => Directory.Delete(dir, true);
}
