/*
 * Runs ShellLinkFile over the Ole32 stub, whose Save writes the link's path and description as two
 * text lines that the tests read back.
 */
#:package xunit.v3@4.0.3
#:project ../src/ShellLinkFile.csproj
using System;
using System.IO;
using Sage.UI.WindowsAPI;
using Xunit;

public class ShellLinkFileTests
{
    /// <summary>
    /// A missing .lnk is appended: "b" saves as "b.lnk", while "c.LNK" is kept unchanged.
    /// </summary>
    [Theory]
    [InlineData("a.txt", "a.lnk")]
    [InlineData("b", "b.lnk")]
    [InlineData("c.LNK", "c.LNK")]
    public void CreateSavesLinkWithLnkExtension(String target, String saved)
    {
        String folder = Directory.CreateTempSubdirectory().FullName + "/";
        new ShellLinkFile().Create("/bin/ls", folder + target, "ls");
        Assert.Equal(new[] { "/bin/ls", "ls" }, File.ReadAllLines(folder + saved));
    }

    [Fact]
    public void CloseAndDisposeReleaseTheLink()
    {
        ShellLinkFile link = new ShellLinkFile();
        Action create = () => link.Create("/bin/ls", Path.GetTempFileName(), "d");
        Assert.Throws<ArgumentException>(() => link.Create("/bin/ls", "", "d"));
        create();
        // Creating again while open must throw exactly Exception, since xUnit's Throws rejects
        // subclasses; Close then allows a new Create.
        Assert.Throws<Exception>(create);
        link.Close();
        create();
        link.Dispose();
        Assert.False(link.IsOpen());
    }
}
