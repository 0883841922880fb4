using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using JOSReader;

namespace quaviZo.Tests.JOSReader;

public class JOSContentsProviderTests
{
    static readonly IJOSContentsProviderFactory Factory = new JOSContentsProviderFactory();

    // Writes a .jos (a tar, gzipped when gz) holding the given entries; returns its path.
    static string MakeJos(bool gz, params (string name, string text)[] entries)
    {
        // A fresh name per call keeps runs apart; gzipped files get an extra ".gz".
        var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.jos" + (gz ? ".gz" : ""));
        // The tar writer leaves outer open, so the usings close outer only after the tar end is
        // written, which also flushes the gzip trailer.
        using (var file = File.Create(path))
        using (Stream outer = gz ? new GZipStream(file, CompressionLevel.Fastest) : file)
        using (var tar = new TarWriter(outer, TarEntryFormat.Pax, leaveOpen: true))
            foreach (var (name, text) in entries)
                tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(text)) });
        return path;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OpensJosAndReadsProjectXmlAndNamedItems(bool gz)
    {
        // project.xml is not the first entry, so it must be found by name rather than by position.
        var path = MakeJos(gz, ("icon.svg", "<svg/>"), ("project.xml", "<project id='p1'/>"), ("step1.png", "PNG"));
        var jos = Factory.Create(path);
        Assert.Equal("<project id='p1'/>", Encoding.UTF8.GetString(jos.GetStreamOnRootXml()));
        Assert.Equal("PNG", Encoding.UTF8.GetString(jos.GetStreamNamedItem("step1.png")));
        Assert.Equal("<svg/>", Encoding.UTF8.GetString(jos.GetStreamNamedItem("icon.svg")));
        // An absent entry gives null, not an exception.
        Assert.Null(jos.GetStreamNamedItem("missing.png"));
        ((IDisposable)jos).Dispose();
    }

    [Fact]
    public void MissingProjectXmlGivesNull()
    {
        var jos = Factory.Create(MakeJos(false, ("step1.png", "PNG")));
        Assert.Null(jos.GetStreamOnRootXml());
    }

    [Theory]
    [InlineData("sqlite://projects.db")]
    [InlineData("dir")]
    [InlineData("no-such-file.jos")]
    public void UnsupportedLocationsAreRefused(string location)
    {
        // A real directory must be refused just like a URL or a missing file.
        if (location == "dir")
            location = Directory.CreateTempSubdirectory().FullName;
        Assert.Throws<JOSContentsProviderCreateException>(() => Factory.Create(location));
    }
}
