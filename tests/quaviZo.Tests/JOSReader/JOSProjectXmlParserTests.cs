using System.Formats.Tar;
using System.Text;
using JOSReader;

namespace quaviZo.Tests.JOSReader;

public class JOSProjectXmlParserTests
{
    /// <summary>
    /// The shared id s1 has a common video plus an image bound to fabric 0330.0005. Step s2 and
    /// sewable w2 exist only for that fabric.
    /// </summary>
    const string ProjectXml = """
        <project identifier="p1">
          <abstract xml:lang="en" id="a1">Tote bag</abstract><abstract xml:lang="de" id="a1">Tasche</abstract>
          <materials xml:lang="en" image="mat.png"><material>Thread</material><material>Zipper</material></materials>
          <fabrics><fabric>0330.0001</fabric><fabric>0330.0005</fabric></fabrics>
          <presentables>
            <presentable id="a1" type="abstract"><icon_file>icon.png</icon_file><presentable_file>a.png</presentable_file></presentable>
            <presentable id="s1" type="video"><vimeo_player>https://player.example/1</vimeo_player></presentable>
            <presentable id="s1" type="image" fabric="0330.0005"><presentable_file>s1-stretch.png</presentable_file></presentable>
          </presentables>
          <steps>
            <step presentableID="s1" sewableID="w1" animation_start_second="5" animation_stop_second="9">
              <heading xml:lang="en">Cut</heading><body xml:lang="en"><p>Cut <b>two</b></p></body></step>
            <step presentableID="s2" fabric="0330.0005"><heading xml:lang="en">Stretch</heading></step>
            <step presentableID="s3"><heading xml:lang="en">Sew</heading></step>
          </steps>
          <sewables>
            <sewable id="w1" loadType="sewMode_load" iconSource="w1.png" sewableSource="w1.vp3" sewableKind="vp3" speed="slow">
              <setting key="width" value="3.5"/></sewable>
            <sewable id="w2" sewableSource="w2.spx" sewableKind="spx" fabric="0330.0005"/>
          </sewables>
        </project>
        """;

    static JOSProjectXmlParser Open()
    {
        var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.jos");
        // Uncompressed tar; without leaveOpen the writer closes the file.
        using (var tar = new TarWriter(File.Create(path), TarEntryFormat.Pax))
            foreach (var (name, text) in new[] { ("mat.png", "PNG"), ("project.xml", ProjectXml) })
                tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(text)) });
        return JOSProjectXmlParser.Create(((IJOSContentsProviderFactory)new JOSContentsProviderFactory()).Create(path));
    }

    [Fact]
    public void ReadsProjectFromJos()
    {
        var parser = Open();
        // French falls back to English; both abstracts share id a1.
        Assert.Equal(("Tasche", "a1"), parser.ReadAbstract("de", null));
        Assert.Equal(("Tote bag", "a1"), parser.ReadAbstract("fr", null));
        var abstractItems = Assert.Single(parser.GetPresentablesForId("a1", null));
        Assert.Equal(JOSProjectXmlParser.PresentableType.Abstract, abstractItems.presentableType);
        // The icon comes before the presentable file.
        Assert.Equal([(JOSProjectXmlParser.PresentableKind.Icon, "icon.png"), (JOSProjectXmlParser.PresentableKind.Image, "a.png")], abstractItems.items);
        var (materials, image) = parser.ReadListMaterials("en").Value;
        Assert.Equal(["Thread", "Zipper"], materials);
        Assert.Equal("mat.png", image);
        Assert.Equal(["0330.0001", "0330.0005"], parser.ReadListOfAllowedFabrics());

        var step = parser.GetStepAtIndex(0, "en", null);
        // Step indexes are zero-based; the animation seconds come from the step's attributes.
        Assert.Equal(("s1", "w1", 0, 5, 9, "Cut"), (step.PresentableID, step.SewableID, step.StepIndex, step.animation_start_second, step.animation_stop_second, step.Heading));
        // The body keeps its inner markup as HTML.
        Assert.Equal("<p>Cut <b>two</b></p>", step.BodyHtml);
        // With no fabric, only the common video counts.
        Assert.Equal([("https://player.example/1", StepResourcePresentableType.video, StepResourceSubType.vimeo_player)], step.Resources);
        Assert.Equal("w1.vp3", step.Sewable.SewableSource);

        var sewable = Assert.Single(parser.GetAllSewables(null));
        // A loadType of sewMode_load maps to MoveAfter.
        Assert.Equal((ISewable.ELoadType.MoveAfter, "w1.png", ISewable.PresentableKind.vp3), (sewable.LoadTypeEnum.Value, sewable.IconSource, sewable.SewableKind.Value));
        // Keys from setting tags are flagged true; other attributes such as speed are flagged
        // false.
        Assert.Equal([(true, "width", "3.5"), (false, "speed", "slow")], sewable.Settings.Select(s => (s.LocatedInSettingTag, s.Key, s.Value)));
    }

    // Fabric-bound steps, presentables and sewables count only for their fabric; an unknown
    // fabric sees the common ones, and past the last step there is none.
    [Theory]
    [InlineData(null, "Cut Sew", 1)]
    [InlineData("0330.0099", "Cut Sew", 1)]
    [InlineData("0330.0005", "Cut Stretch Sew", 2)]
    public void StepsAndSewablesFollowTheFabric(string fabric, string headings, int sewables)
    {
        var parser = Open();
        // Reads steps until the first null, checking at most five indexes.
        var steps = Enumerable.Range(0, 5).Select(i => parser.GetStepAtIndex(i, "en", fabric)).TakeWhile(s => s != null).ToList();
        Assert.Equal(headings, string.Join(" ", steps.Select(s => s.Heading)));
        Assert.Null(parser.GetStepAtIndex(steps.Count, "en", fabric));
        // Fabric 0330.0005 adds the stretch image to step s1's resources.
        Assert.Equal(fabric == "0330.0005" ? 2 : 1, steps[0].Resources.Count);
        Assert.Equal(sewables, parser.GetAllSewables(fabric).Count());
    }
}
